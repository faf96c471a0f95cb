/*
 * Decides whether to offer a data migration, and launches the migration tool found in a folder
 * beside the application. Checking and launching are separate calls, so a caller checks
 * availability, asks the user, then runs the tool.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using log4net;

namespace Seldavex.Lordevan.Modules.Main
{
	internal static class MigrationToolHelper
	{
		private static readonly ILog Log = LogManager.GetLogger("Seldavex.Lordevan.Main.MigrationToolHelper");

		private static readonly string CurrentAppPath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);

		private static readonly string MigrationToolPath = Path.Combine(CurrentAppPath, "Migration\\MigrationTool.exe");

		public static bool IsMigrationAvailable()
		{
			var appDataFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "HearSIM\\");
			var accountFilePath = Path.Combine(appDataFolderPath, "Accounts.bin");
			var screenerFilePath = Path.Combine(appDataFolderPath, "Screeners.bin");
			var riskFactorFilePath = Path.Combine(appDataFolderPath, "RiskFactors.txt");
			var facilitiesFilePath = Path.Combine(appDataFolderPath, "Facilities.txt");
			var protocolsFilePath = Path.Combine(appDataFolderPath, "Protocols.txt");
			var deviceOptionsFilePath = Path.Combine(appDataFolderPath, "DeviceOptions.txt");
			var headerFilePath = Path.Combine(appDataFolderPath, "ReportHeader.txt");
			var databaseFilePath = Path.Combine(appDataFolderPath, "Database.sdf");

			var filePaths = new List<string>
			{
				accountFilePath,
				screenerFilePath,
				riskFactorFilePath,
				facilitiesFilePath,
				protocolsFilePath,
				deviceOptionsFilePath,
				headerFilePath,
				databaseFilePath
			};

			// Tests run in order and stop early: a saved opt-out ends the check, then the tool
			// must exist, then any one of the eight legacy files in the shared data folder is
			// enough.
			return !Properties.Settings.Default.NoMigrationPrompt &&
				File.Exists(MigrationToolPath) &&
				filePaths.Any(File.Exists);
		}

		public static void RunMigrationTool()
		{
			// The runas verb with shell execute asks Windows to start the tool elevated.
			var startInfo = new ProcessStartInfo
			{
				Verb = "runas",
				UseShellExecute = true,
				FileName = MigrationToolPath
			};

			try
			{
				using(var process = new Process { StartInfo = startInfo })
				{
					process.Start();
				}
			}
			catch(Win32Exception e)
			{
				// Declining the elevation prompt surfaces as a Win32Exception; the error is logged
				// and this application exits with code zero.
				Log.Error(e);
				Environment.Exit(0);
			}
		}
	}
}
