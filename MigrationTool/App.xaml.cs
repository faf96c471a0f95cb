/*
 * Starts the application only when it runs with administrator rights and no other copy holds the
 * machine-wide named mutex, then hands control to the bootstrapper. Logging is configured first so
 * that every later refusal or crash can be recorded. Both the UI dispatcher and the app domain
 * send unhandled exceptions to one handler that logs, shows a message and ends the process. The
 * static mutex keeps the single-instance claim for the life of the process.
 */
using Seldavex.Lordevan.Utilities;
using log4net;
using MigrationTool.Properties;
using System;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace MigrationTool
{
    public partial class App : Application
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(App));
        
        protected override void OnStartup(StartupEventArgs e)
        {
            // The log (read back by LogFileService) is set up from the log4net section of App.config.
            log4net.Config.XmlConfigurator.Configure();

            // Registered before the privilege and instance checks, so failures in those checks or
            // in the bootstrapper reach the same handler.
            Current.DispatcherUnhandledException += (sender, args) => OnUnhandledException(args.Exception);
            // ExceptionObject need not be an Exception, and in that case the as cast passes null
            // to the handler.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => OnUnhandledException(args.ExceptionObject as Exception);
            
            var identity = WindowsIdentity.GetCurrent();

            var isAdmin = new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            if (!isAdmin)
            {
                Log.Error("Migration application could not run without Administrator privileges.");
                MessageBox.Show(MigrationTool.Properties.Resources.StartUp_AdministratorPrivilegesRequired, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                // Every refusal path here exits with code 0, the same code as a normal exit.
                Environment.Exit(0);
            }

            Log.InfoFormat("{0}{2} started {1}", identity.Name, Assembly.GetExecutingAssembly().FullName, isAdmin ? " with administrative privileges" : string.Empty);

            try
            {
                // Limit execution to a single instance
                mutex = new Mutex(true, "Global\\{C85C4F11-04BD-425E-A518-0EFCF701969A}");
            }
            catch (UnauthorizedAccessException exception)
            {
                Log.Error(exception);
                MessageBox.Show(MigrationTool.Properties.Resources.StartUp_ApplicationAlreadyRunningDifferentUserError_Message, MigrationTool.Properties.Resources.StartUp_ApplicationAlreadyRunningError_Title, MessageBoxButton.OK, MessageBoxImage.Information);
                Environment.Exit(0);
            }
            try
            {
                // The constructor asked for initial ownership, so if this process created the
                // mutex it already owns it and this zero-timeout wait returns true at once; a
                // mutex held by another process makes the wait return false immediately without
                // blocking.
                if (!mutex.WaitOne(TimeSpan.Zero, true))
                {
                    Log.Info("Migration tool running, exiting this instance.");
                    MessageBox.Show(MigrationTool.Properties.Resources.StartUp_ApplicationAlreadyRunningError_Message, MigrationTool.Properties.Resources.StartUp_ApplicationAlreadyRunningError_Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    Environment.Exit(0);
                }
            }
            catch (AbandonedMutexException exception)
            {
                Log.Error(exception);
                //Get the ownership of the mutex because the process that created it has exited.
            }

            // Reached only after both the privilege check and the instance check pass.
            var bootstrapper = new Bootstrapper();
            bootstrapper.Run();
        }

        private void OnUnhandledException(Exception exception)
        {
            Log.Error(exception);
            MessageBox.Show(MigrationTool.Properties.Resources.UnhandledException_Message + "\n" + MigrationTool.Properties.Resources.SeeLogForDetails, MigrationTool.Properties.Resources.UnhandledException_Title, MessageBoxButton.OK, MessageBoxImage.Error);
            Environment.Exit(0);
        }
        #region DataMembers

        /// <summary>
        /// Kept in a static field so the mutex stays referenced, and owned, until the process ends.
        /// </summary>
        private static Mutex mutex;
        #endregion //DataMembers

    }
}
