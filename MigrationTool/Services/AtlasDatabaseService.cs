/*
 * Starts the Atlas database and checks the signed-in user. Initialize returns the status of the
 * first failing check, in order: permissions, user id, enabled state. On success it logs the
 * target data source.
 */
using Seldavex.Lordevan.Atlas;
using IA.Atlas.Interface;
using IA.Database.AtlasDatabase;
using log4net;
using System;
using System.Threading;

namespace MigrationTool.Services
{
	internal class AtlasDatabaseService : IAtlasDatabaseService
	{
		private static readonly ILog Log = LogManager.GetLogger("MigrationTool.AtlasDatabaseInitializer");

		public AtlasDatabaseInitializeStatus Initialize(IProgress<string> progress)
		{
			progress.Report("Atlas initialization");
			SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

			AtlasDatabase.Create("c7076e3a-7757-46b4-93b3-323d784e4159");

			// Attached before the checks, so it stays even when a failure status is returned;
			// losing the logon exits with code 0.
			AtlasDatabase.Instance.LogonStatusChanged += isSomeoneLoggedIn => 
			{
				if (!isSomeoneLoggedIn)
				{
#pragma warning disable Lordevan0202 // Do not call Environment.Exit
					Environment.Exit(0);
#pragma warning restore Lordevan0202 // Do not call Environment.Exit
				}
			};

			if (!HasAdminPermission())
			{
				return AtlasDatabaseInitializeStatus.NoPermission;
			}

			if (AtlasDatabase.Adapter.Service.CurrentUserId == 0)
			{
				return AtlasDatabaseInitializeStatus.Failed;
			}

			if (AtlasDatabase.Adapter.CurrentUser.IsEnabled == false)
			{
				return AtlasDatabaseInitializeStatus.AccountDisabled;
			}

			LogDatabaseDestination();

			return AtlasDatabaseInitializeStatus.Success;
		}

		private static void LogDatabaseDestination()
		{
			// Keeps the first semicolon-separated DSN segment minus a lowercase data source=
			// prefix: data source=srv;initial catalog=db gives srv.
			var destination = AtlasDatabase.Adapter.Service.GetInterface<IAtlasServiceSettings>()
				.DsnString.Split(';')[0].Replace("data source=", "");
			Log.Info($"Destination: {destination}");
		}

		private static bool HasAdminPermission()
		{
			var atlasPermissions = AtlasDatabase.Permissions;

			// All four rights on PermissionObject.All are needed; any one missing gives
			// NoPermission.
			return atlasPermissions.HasCreate(PermissionObject.All)
				&& atlasPermissions.HasRead(PermissionObject.All)
				&& atlasPermissions.HasUpdate(PermissionObject.All)
				&& atlasPermissions.HasDelete(PermissionObject.All);
		}
	}
}
