/*
 * Starts the WPF application. It configures logging and crash reporting, sends unhandled
 * exceptions from both the UI dispatcher and the app domain to one handler, and reads the
 * command-line flags. It then allows only one instance through a machine-wide named mutex, runs
 * the bootstrapper and hands any gdt value to the GDT service. The mutex sits in a static field,
 * so it stays reachable for the life of the process.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Seldavex.Lordevan.Modules.Main;
using log4net;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using DRATELIO.Common.Tracking.Wpf;
using Microsoft.Data.Services.Client;
using Seldavex.Lordevan.Services.Gdt;
using System.Security.Principal;
using Seldavex.Lordevan.Translations.Properties;

namespace Seldavex.Lordevan.Main
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(App));

        /// <summary>
        /// Could be a better solution, but I really failed implementing the current instance finder example
        /// http://msdn.microsoft.com/en-gb/library/system.windows.application.currentinstance(v=vs.110).aspx
        /// </summary>
        private static Mutex mutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            // The log is set up from the log4net section of App.config.
            log4net.Config.XmlConfigurator.Configure();

            // Runs after logging is configured, and both exception hooks below are attached after
            // it, so their handler's Log.Error has configured output.
            CrashReporter.Init();

            //UI unhandled exceptions        
            Current.DispatcherUnhandledException += (sender, args) => OnUnhandledException(args.Exception);

            //Non-UI unhandled exceptions
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => OnUnhandledException(args.ExceptionObject as Exception);

            //Control Otoaccess
            var startedFromOtoAccess = e.Args.Any() && e.Args.Contains("-OtoAccess");

            //Load GDT Information...
            var gdt = e.Args.FirstOrDefault(s => s.StartsWith("-gdt="))?.Substring(5);

            //Check if run with admin
            var identity = WindowsIdentity.GetCurrent();
            // Computed once and used twice: as a suffix in the start log line and for the admin
            // trace at the end.
            var isAdmin = new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);

            //Log
            Log.InfoFormat("{0}{2} started {1}", identity.Name, Assembly.GetExecutingAssembly().FullName, isAdmin ? " with administrative privileges" : string.Empty);

            //Only one instance allowed
            try
            {
                // With the "Global\\" prefix the name is shared across sessions, so a mutex
                // created by another user's instance can make this constructor throw instead of
                // opening it.
                mutex = new Mutex(true, "Global\\{CCE25C30-E3B6-431B-944A-2C3C70A87745}");
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                Log.Error(unauthorizedAccessException);
                MessageBox.Show(Strings.StartUp_ApplicationAlreadyRunningDifferentUserError_Message, Strings.StartUp_ApplicationAlreadyRunningError_Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Exit code 0 ends the process at once, before the bootstrapper has run.
                Environment.Exit(0);
            }

            //Check if HearSIM running...
            try
            {
                // A zero timeout returns at once; a second launch gets false because another
                // process owns the mutex. If this process created it, it already owns it and the
                // wait succeeds again.
                if (!mutex.WaitOne(TimeSpan.Zero, true))
                {
                    Log.Info("HearSIM running, exiting this instance.");
                    MessageBox.Show(Strings.StartUp_ApplicationAlreadyRunningError_Message, Strings.StartUp_ApplicationAlreadyRunningError_Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    Environment.Exit(0);
                }
            }
            catch (AbandonedMutexException abandonedMutexException)
            {
                // An abandoned mutex passes ownership to this thread, so startup continues after
                // logging.
                Log.Error(abandonedMutexException);
            }

            //Run Prism
            var bootstrapper = new Bootstrapper();
            bootstrapper.Run();

            //Process GDT Info...
            if (!string.IsNullOrEmpty(gdt))
            {
                // The value comes from the first argument starting with "-gdt=", with those five
                // characters removed: "-gdt=abc" yields "abc". A bare "-gdt=" yields an empty
                // string and is skipped.
                GdtService.LoadInformation(gdt);
            }

            //Tracking
            if (isAdmin)
            {
                Tracker.Instance.TrackTrace("Started with admin rights", TraceEventType.Information);
            }

            Tracker.Instance.TrackTrace(startedFromOtoAccess? "Started from OtoAccess" : "Started directly", TraceEventType.Information);
        }

        /// <summary>
        /// Logs and reports thrown unhandled exceptions.
        /// </summary>
        /// <param name="exception">Exception thrown.</param>
        private static void OnUnhandledException(Exception exception)
        {
            // The exit is tracked first. ExceptionObject that is not an Exception arrives here as
            // null and is still logged and tracked.
            Tracker.Instance.TrackApplicationExit();

            Log.Error(exception);
            Tracker.Instance.TrackException(exception, true);
            
            //DbProviderException
            if (exception is DataServiceQueryException || exception is System.Data.SqlClient.SqlException)
            {
                // Only data-service query and SQL exceptions get a message and a forced exit; all
                // other exceptions are only logged and tracked.
                MessageBox.Show(Strings.UnhandledConnectionException_Message, Strings.UnhandledConnectionException_Title, MessageBoxButton.OK, MessageBoxImage.Error);
                Environment.Exit(0);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Records the exit before base.OnExit raises the Exit event.
            Tracker.Instance.TrackApplicationExit();
            base.OnExit(e);
        }
    }
}
