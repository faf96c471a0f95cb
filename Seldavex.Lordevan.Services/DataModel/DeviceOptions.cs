/*
 * Holds eight on/off switches for the screening device as bindable properties. Each setter goes
 * through Prism's SetProperty, which stores the value and raises PropertyChanged only when it
 * differs. Writing back an unchanged value from a bound checkbox therefore raises no notification.
 * All switches start false, so a new instance has every option off until it is set.
 */
using Prism.Mvvm;

namespace Seldavex.Lordevan.DataModel
{
    /// <summary>
    /// The options switched on the screening device.
    /// </summary>
    public class DeviceOptions : BindableBase
    {
        /// <summary>
        /// Each field is written only through its property's setter, so every change is announced.
        /// </summary>
        private bool autoIdEnabled;
        private bool commentsEnabled;
        private bool loginEnabled;
        private bool printerEnabled;
        private bool quickTestEnabled;
        private bool stopReasonEnabled;
        private bool testFieldsEnabled;
        private bool ethnicitiesEnabled;

        public bool AutoIdEnabled
        {
            get => autoIdEnabled;
            set => SetProperty(ref autoIdEnabled, value);
        }

        public bool CommentsEnabled
        {
            get => commentsEnabled;
            set => SetProperty(ref commentsEnabled, value);
        }

        public bool LoginEnabled
        {
            get => loginEnabled;
            set => SetProperty(ref loginEnabled, value);
        }

        public bool PrinterEnabled
        {
            get => printerEnabled;
            set => SetProperty(ref printerEnabled, value);
        }

        public bool QuickTestEnabled
        {
            get => quickTestEnabled;
            set => SetProperty(ref quickTestEnabled, value);
        }

        public bool StopReasonEnabled
        {
            get => stopReasonEnabled;
            set => SetProperty(ref stopReasonEnabled, value);
        }

        public bool TestFieldsEnabled
        {
            get => testFieldsEnabled;
            set => SetProperty(ref testFieldsEnabled, value);
        }

        public bool EthnicitiesEnabled
        {
            get => ethnicitiesEnabled;
            set => SetProperty(ref ethnicitiesEnabled, value);
        }
    }
}
