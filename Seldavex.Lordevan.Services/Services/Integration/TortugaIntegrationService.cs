// The external Tortuga measurement program is a host program that is not rebuilt here. This
// service finds it in the process list and hands it a patient the way this program takes one
// over itself: as a GDT request for a new examination, passed on the command line (-gdt=file).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using log4net;
using Prism.Mvvm;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Translations.Properties;

namespace Seldavex.Lordevan.Services.Integration
{
    public class TortugaIntegrationService : BindableBase
    {
        public const string ProcessName = "Tortuga";

        private static readonly ILog Log = LogManager.GetLogger(typeof(TortugaIntegrationService));

        private readonly IPatientDataStore patientDataStore;
        /// <summary>
        /// Fires every 2 seconds on a thread-pool thread, so IsTortugaRunning and its
        /// PropertyChanged can change off the UI thread.
        /// </summary>
        private readonly Timer processWatch = new Timer(2000);
        private bool isTortugaRunning;

        public TortugaIntegrationService(IPatientDataStore patientDataStore)
        {
            this.patientDataStore = patientDataStore;
            // Sets the first value now, so the property is right before the first tick 2 seconds
            // later.
            IsTortugaRunning = FindTortuga() != null;
            processWatch.Elapsed += (sender, args) => IsTortugaRunning = FindTortuga() != null;
            processWatch.Start();
        }

        public bool IsTortugaRunning
        {
            get => isTortugaRunning;
            private set => SetProperty(ref isTortugaRunning, value);
        }

        public async Task StartMeasurementAsync(int id, IDialogPresenter dialogPresenter)
        {
            // Reads the stored patient by its database ID on a background thread, then hands it
            // over through the overload below.
            await StartMeasurementAsync(await Task.Run(() => patientDataStore.Read(id)), dialogPresenter);
        }

        /// <summary>
        /// A failed hand-over is shown to the user.
        /// </summary>
        public async Task StartMeasurementAsync(IPatientOverview patient, IDialogPresenter dialogPresenter)
        {
            try
            {
                // Any exception from HandOver, including Tortuga not running or a failed file
                // write or start, comes back through the await and is caught here.
                await Task.Run(() => HandOver(patient));
            }
            catch (Exception exception)
            {
                Log.Error(exception);
                await dialogPresenter.ShowGenericDialog(Strings.PatientImportStatusToStringConverter_Convert_Error, exception.Message, string.Empty, Strings.Dialog_Button_Ok);
            }
        }

        private static Process FindTortuga() => Process.GetProcessesByName(ProcessName).FirstOrDefault();

        private static void HandOver(IPatientOverview patient)
        {
            // Searches the process list again instead of trusting IsTortugaRunning, which can be
            // up to 2 seconds old.
            var tortuga = FindTortuga() ?? throw new InvalidOperationException($"{ProcessName} is not running.");
            // The same temp file is overwritten on every hand-over.
            var file = Path.Combine(Path.GetTempPath(), ProcessName + ".gdt");
            var lines = new[]
            {
                ("8000", "6302"), ("3000", patient.PatientId), ("3101", patient.LastName), ("3102", patient.FirstName),
                ("3103", patient.BirthDate.ToString("ddMMyyyy", System.Globalization.CultureInfo.InvariantCulture))
            };
            // Each line is the 3-digit line length, the 4-digit field ID, the value and CRLF: the
            // length is 3 + 4 + 2 = 9 plus the value length, so a 6-letter last name gives
            // "0153101" and the name. A null value counts as length 0 and writes nothing.
            System.IO.File.WriteAllText(file, string.Concat(lines.Select(line => $"{9 + (line.Item2 ?? "").Length:000}{line.Item1}{line.Item2}\r\n")),
                Encoding.GetEncoding("ISO-8859-1"));
            // Starts the executable of the running Tortuga process again, passing the quoted file
            // path.
            Process.Start(tortuga.MainModule.FileName, $"-gdt=\"{file}\"");
        }
    }
}
