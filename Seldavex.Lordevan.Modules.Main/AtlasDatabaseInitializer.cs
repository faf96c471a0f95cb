/*
 * Connects the application to its central database at startup: it reports progress, times the
 * creation of the database singleton and wires up its logon, patient-switch and action events. If
 * no usable user is logged in, it ends the process. Otherwise it creates or resets permissions
 * through an account-creator factory, and in preview builds it logs the connection strings with
 * passwords masked. Two best-effort steps then open their own SQL connections: one renames certain
 * module rows, and the other reads the server version and data-file size and sends them as a
 * tracking event. Initialize does all of this synchronously and returns an already completed task.
 */
using Seldavex.Lordevan.Services.Accounts;
using Seldavex.Lordevan.Services.EditMode;
using Seldavex.Lordevan.Services.Initialization;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using DRATELIO.Common.Tracking.Wpf;

namespace Seldavex.Lordevan.Modules.Main
{
    internal class AtlasDatabaseInitializer : IInitializable
    {
        /// <summary>
        /// Read on every patient-switch request, so the answer always reflects whether an edit is
        /// in progress at that moment.
        /// </summary>
        readonly IEditModeService editModeService;
        readonly Func<IAccountCreatorService> accountCreatorService;
        /// <summary>
        /// Every use of this logger sits behind a preview-build check, so release builds write
        /// nothing through it.
        /// </summary>
        static readonly ILog Log = LogManager.GetLogger("Seldavex.Lordevan.Modules.Main.AtlasDatabaseInitializer");

        /// <param name="accountCreatorService">Built once the database is created, since its repository keeps the adapter it is given.</param>
        public AtlasDatabaseInitializer(IEditModeService editModeService, Func<IAccountCreatorService> accountCreatorService)
        {
            this.editModeService = editModeService;
            this.accountCreatorService = accountCreatorService;
        }

        public Task Initialize(IProgress<string> progress)
        {
            progress.Report(Strings.AtlasDatabaseInitializer_Initialize_Connecting_to_OtoAccess);

            // Installs a plain default context on the calling thread before the database singleton
            // is created and its events are hooked.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());

            var watch = new Stopwatch();

            watch.Start();
            IA.Database.AtlasDatabase.AtlasDatabase.Create("9d990f36-c0c1-4c82-bbf2-43013cf017e4");
            watch.Stop();

            // The format prints days.hours:minutes:seconds, so a creation that took 7 seconds is
            // traced as 0.00:00:07.
            Tracker.Instance.TrackTrace(string.Format("OtoAccess initialization time: {0:d'.'hh':'mm':'ss}", watch.Elapsed));

            // Once the logon status reports that nobody is logged in, the whole process exits with
            // code 0.
            IA.Database.AtlasDatabase.AtlasDatabase.Instance.LogonStatusChanged += isSomeoneLoggedIn =>
            {
                if (!isSomeoneLoggedIn)
                {
                    Environment.Exit(0);
                }
            };

            // While an edit is open, switching patients is refused and the database is told there
            // is data. With no edit open, switching is allowed and no data is reported.
            IA.Database.AtlasDatabase.AtlasDatabase.Instance.PrepareSwitchPatient += () =>
            {
                IA.Database.AtlasDatabase.AtlasDatabase.Instance.AllowSwitchPatient = !editModeService.IsEditing;
                IA.Database.AtlasDatabase.AtlasDatabase.Instance.HasData = editModeService.IsEditing;
            };

            IA.Database.AtlasDatabase.AtlasDatabase.Adapter.ActionInvoked += Adapter_ActionInvoked;

            var permissions = new IA.Atlas.Adapter.Permissions(IA.Database.AtlasDatabase.AtlasDatabase.Adapter);

            // Any one of these conditions is enough to log the user out and terminate: no current
            // user id (0), no permission group, or a disabled account.
            if (IA.Database.AtlasDatabase.AtlasDatabase.Adapter.Service.CurrentUserId == 0
                || permissions.HasCurrentUserPermissionGroup() == false
                || IA.Database.AtlasDatabase.AtlasDatabase.Adapter.CurrentUser.IsEnabled == false)
            {
                IA.Database.AtlasDatabase.AtlasDatabase.Adapter.LogOut();
                Environment.Exit(0);

                return Task.CompletedTask;
            }

            // The factory is called only here, after creation and the user check have succeeded,
            // so the service is built against the live adapter.
            accountCreatorService().CreateOrResetPermissions();

            // Log database connection strings in preview builds
            if (PreviewInfo.IsPreview)
            {
                var settings = IA.Database.AtlasDatabase.AtlasDatabase.Adapter.Service.GetInterface<IA.Atlas.Interface.IAtlasServiceSettings>();

                Log.Info("ATLAS database connection string: " + RedactPassword(settings.DsnString));
                Log.Info("ATLAS database admin connection string: " + RedactPassword(settings.DsnAdminString));
            }

            TryFixModuleNames();
            TrackDatabaseUsage();

            return Task.CompletedTask;
        }

        /// <summary>
        /// The string is parsed with SqlConnectionStringBuilder, and a null input is treated as
        /// empty. The rebuilt string comes back with any password replaced by asterisks. If the
        /// string cannot be parsed, a fixed placeholder is returned, so the raw text never reaches
        /// the log.
        /// </summary>
        static string RedactPassword(string connectionString)
        {
            try
            {
                var builder = new SqlConnectionStringBuilder(connectionString ?? string.Empty);

                if (!string.IsNullOrEmpty(builder.Password))
                {
                    builder.Password = "*****";
                }

                return builder.ConnectionString;
            }
            catch (Exception)
            {
                return "<unparsable>";
            }
        }

        /// <summary>
        /// Handles only the request to show the application's dialog and ignores every other
        /// action. It brings forward the process named after the executing assembly, and any
        /// failure there is swallowed.
        /// </summary>
        void Adapter_ActionInvoked(object sender, IA.Atlas.Interface.ApplicationAction action, string[] arguments)
        {
            if (action != IA.Atlas.Interface.ApplicationAction.ShowOtoPcDialog)
            {
                return;
            }

            try
            {
                SystemWindows.BringProcessToFront(Assembly.GetExecutingAssembly().GetName().Name);
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Sets fixed display names on three module rows, matched by GUID. The name check in the
        /// join means rows that already hold the new name are not touched, so running this on every
        /// startup changes nothing after the first time. Errors are tracked and do not stop
        /// startup.
        /// </summary>
        static void TryFixModuleNames()
        {
            try
            {
                var settings = IA.Database.AtlasDatabase.AtlasDatabase.Adapter.Service.GetInterface<IA.Atlas.Interface.IAtlasServiceSettings>();

                using (var connection = new SqlConnection(settings.DsnString))
                {
                    connection.Open();

                    const string query = @"UPDATE Modules
                     SET fld_modulename = ModuleChanges.ModuleName
                    FROM [atlas_schema].t_module Modules
                    JOIN (SELECT '472dc2b3-63d8-4dd8-b37e-ee6ee37041ac' as ModuleId
                               , 'H-ABR' as ModuleName
                           UNION
                          SELECT '294d7e56-251c-4697-8bce-ae380f57dd62' as ModuleId
                               , 'H-DPOAE' as ModuleName
                           UNION
                          SELECT '7d983366-b834-444b-99a2-3474472701a5' as ModuleId
                               , 'H-TEOAE' as ModuleName
                  	     ) as ModuleChanges
                  	  ON (ModuleChanges.ModuleId = Modules.fld_guid
                     AND ModuleChanges.ModuleName != Modules.fld_modulename)";

                    using (var command = new SqlCommand(query, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exception)
            {
                Tracker.Instance.TrackException(exception);

                if (PreviewInfo.IsPreview)
                {
                    Log.Error("Failed to try to fix module names", exception);
                }
            }
        }

        /// <summary>
        /// Properties stay null if the server queries return no rows.
        /// </summary>
        static void TrackDatabaseUsage()
        {
            var databaseInfo = new DatabaseInfo();

            try
            {
                var settings = IA.Database.AtlasDatabase.AtlasDatabase.Adapter.Service.GetInterface<IA.Atlas.Interface.IAtlasServiceSettings>();

                using (var connection = new SqlConnection(settings.DsnString))
                {
                    connection.Open();

                    const string versionQuery = @"SELECT @@VERSION as product_name
                       , SERVERPROPERTY('ProductVersion') as version
	                   , SERVERPROPERTY('ProductLevel') as level
	                   , SERVERPROPERTY('Edition') as edition;";

                    using (var command = new SqlCommand(versionQuery, connection))
                    using (var reader = command.ExecuteReader())
                    {
                        // A single row of server properties is expected, and its four columns map
                        // in order onto the fields below.
                        if (reader.HasRows && reader.Read())
                        {
                            databaseInfo.ProductName = reader.GetString(0);
                            databaseInfo.ProductVersion = reader.GetString(1);
                            databaseInfo.ProductLevel = reader.GetString(2);
                            databaseInfo.Edition = reader.GetString(3);
                        }
                    }

                    // With a database name, sp_helpdb returns two result sets. The second lists
                    // the database files, and its fifth column (index 4) is the size text, such as
                    // "8192 KB". Only the first file row is read.
                    using (var command = new SqlCommand("EXEC sp_helpdb 'ATLAS'", connection))
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.HasRows && reader.NextResult() && reader.Read())
                        {
                            databaseInfo.DataSize = reader.GetString(4);
                        }
                    }
                }

                // Sizes are sent both as the raw server text and as parsed megabytes. A failure
                // anywhere in this block goes to the catch below rather than ending startup.
                Tracker.Instance.TrackEvent(
                    "DATABASEUSAGE",
                    "OtoAccess",
                    properties: new List<Tuple<string, string>>
                    {
                        new Tuple<string, string>("ProductName", databaseInfo.ProductName),
                        new Tuple<string, string>("ProductVersion", databaseInfo.ProductVersion),
                        new Tuple<string, string>("Edition", databaseInfo.Edition),
                        new Tuple<string, string>("IsExpressEdition", databaseInfo.IsExpressEdition ? "Yes" : "No"),
                        new Tuple<string, string>("DataSize", databaseInfo.DataSize),
                        new Tuple<string, string>("MaxDbSize", $"{databaseInfo.MaxDbSize}"),
                        new Tuple<string, string>("ActualDbSize", $"{databaseInfo.ActualDbSize}")
                    });
            }
            catch (Exception exception)
            {
                Tracker.Instance.TrackException(exception);

                if (PreviewInfo.IsPreview)
                {
                    Log.Error("Failed to retrieve database usage", exception);
                }
            }
        }

        /// <summary>
        /// Fields are filled from the two queries; the size and edition properties are computed
        /// from them.
        /// </summary>
        class DatabaseInfo
        {
            public string ProductName { get; set; }
            public string ProductVersion { get; set; }
            public string ProductLevel { get; set; }
            public string Edition { get; set; }
            public string DataSize { get; set; }
            public bool IsExpressEdition => Edition.StartsWith("Express Edition", StringComparison.InvariantCultureIgnoreCase);
            /// <summary>
            /// Per the comment below, the value is in megabytes, with one limit for Express
            /// editions and another for the rest.
            /// </summary>
            public int MaxDbSize
            {
                get
                {
                    if (!IsExpressEdition)
                    {
                        return 2147483;
                    }

                    // MB
                    return 10737;
                }
            }

            public double ActualDbSize => ParseSizeToMb(DataSize);

            /// <summary>
            /// The text is split on spaces into a number and an optional unit, and the result is
            /// converted to megabytes. For example, "8192 KB" gives 8192 / 1024 = 8, "1.5 GB" gives
            /// 1536, a bare "300" gives 300, and an unknown unit gives 0.
            /// </summary>
            static double ParseSizeToMb(string number)
            {
                if (string.IsNullOrEmpty(number))
                {
                    return 0;
                }

                var components = number.Split(new[] { " " }, StringSplitOptions.None);

                if (components.Length == 0)
                {
                    return 0;
                }

                // The result of TryParse is ignored, so unparsable text leaves the value at 0.
                double.TryParse(components[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var value);

                if (components.Length == 1)
                {
                    return value;
                }

                // Unit matching ignores case and surrounding whitespace.
                switch (components[1].Trim().ToLower())
                {
                    case "kb":
                        return value / 1024.0;
                    case "mb":
                        return value;
                    case "gb":
                        return value * 1024.0;
                    default:
                        return 0;
                }
            }
        }
    }
}
