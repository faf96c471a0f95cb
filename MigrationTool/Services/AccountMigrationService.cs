/*
 * Migrates stored accounts into the Atlas adapter and, on request, removes the source file. Both
 * do work only when the user has selected and enabled accounts. MigrateAsync resets permissions
 * and restores the account list through the persistence service. For each account it updates an
 * existing user's group or adds the user, reporting percent progress. Clear sends the accounts
 * file to the recycle bin.
 */
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Services.Accounts;
using Seldavex.Lordevan.Services.Initialization;
using Seldavex.Lordevan.Utilities;
using IA.Atlas.Adapter;
using log4net;
using Microsoft.VisualBasic.FileIO;
using MigrationTool.Extensions;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MigrationTool.Services
{
	internal class AccountMigrationService : IMigrationService, IInitializable
	{
		private static readonly ILog Log = LogManager.GetLogger("MigrationTool.Services.AccountMigrationService");

		private readonly IPersistent<System.Collections.Generic.List<Account>> persistent;
		private readonly IAccountCreatorService accountCreatorService;
		private readonly IAtlasAdapter adapter;
		private readonly UserChoice userChoice;
		private readonly IPathService pathService;

		public AccountMigrationService(IPersistent<System.Collections.Generic.List<Account>> persistent,
			IAccountCreatorService accountCreatorService,
			IAtlasAdapter adapter,
			UserChoice userChoice,
			IPathService pathService)
		{
			this.persistent = persistent;
			this.accountCreatorService = accountCreatorService;
			this.adapter = adapter;
			this.userChoice = userChoice;
			this.pathService = pathService;
		}

		public Task Initialize(IProgress<string> progress)
		{
			progress.Report("Loading configuration");
			return Task.CompletedTask;
		}

		/// <summary>
		/// Runs on the thread pool and yields null when skipped or finished, or a message string
		/// when the user cancels or any step throws.
		/// </summary>
		public async Task<string> MigrateAsync(MultiProgress progress, CancellationToken cancelToken)
		{
			return await Task.Run(() =>
			{
				if (!userChoice.IsAccountsSelected || !userChoice.IsAccountsEnabled)
				{
					return null;
				}

				Log.Info("Migration accounts starts.");
				Log.Info($"Source:");
				Log.Info($"    Accounts: {pathService.AccountsPath}");
				progress.ReportMainProgress("Migrating accounts...");
				progress.SubProgressValue = 0;

				// Runs before the file check, so permissions are reset even when no accounts file
				// exists.
				accountCreatorService.CreateOrResetPermissions();

				System.Collections.Generic.List<Account> accounts = null;
				// A missing file is only reported; the method still reaches the final log, which
				// then shows None, and returns null.
				if (!System.IO.File.Exists(pathService.AccountsPath))
				{
					progress.ReportMainProgress("Accounts file not found.");
					Log.Error("Accounts file does not exist.");
				}
				else
				{
					try
					{
						progress.ReportSubProgress("Restoring accounts...");
						accounts = new System.Collections.Generic.List<Account>(persistent.Restore());

						var counter = 0;
						foreach (var item in accounts)
						{
							// Checked before each account, so accounts already handled stay
							// migrated when the loop stops.
							if (cancelToken.IsCancellationRequested)
							{
								return "Migration stopped by user.";
							}
							// Integer percent after this account: the third of four gives 300 / 4
							// = 75. Count is at least one inside the loop.
							progress.SubProgressValue = (++counter * 100) / accounts.Count;

							if (adapter.UserExists(item))
							{
								adapter.UpdateUserGroup(item);
								Log.Info($"Account {item.AccountName}'s group updated.");
							}
							else
							{
								adapter.AddUserAndExaminer(item);
								Log.Info($"Account {item.AccountName} added.");
							}
						}
					}
					catch (Exception ex)
					{
						// Any exception from restoring or from the adapter ends the whole run;
						// only the message text is logged.
						Log.Error("Could not migrate accounts. Error message: " + ex.Message);
						return "Could not migrate accounts.";
					}
				}

				Log.Info($"Migration accounts finished successfully, nr: {(accounts == null ? "None" : accounts.Count.ToString())}.");

				progress.ReportMainProgress("");

				return null;
			});
		}

		public Task Clear()
		{
			if (!userChoice.IsAccountsSelected || !userChoice.IsAccountsEnabled)
			{
				return Task.CompletedTask;
			}

			if (System.IO.File.Exists(pathService.AccountsPath))
			{
				// Sends the file to the recycle bin, showing a dialog only on error.
				FileSystem.DeleteFile(pathService.AccountsPath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
			}

			return Task.CompletedTask;
		}
	}
}
