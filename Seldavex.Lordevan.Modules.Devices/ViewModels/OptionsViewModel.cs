/*
 * View model for device options: it wraps DeviceOptionsService and keeps the ethnicity mandatory
 * flag consistent with whether ethnicities are enabled.
 */
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Utilities;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Devices.ViewModels
{
    internal class OptionsViewModel : NavigationViewModelBase
    {
        private readonly PatientFieldListService patientFieldListService;

        public OptionsViewModel(DeviceOptionsService deviceOptionsService, PatientFieldListService patientFieldListService)
        {
            DeviceOptionsService = deviceOptionsService;
            this.patientFieldListService = patientFieldListService;
            // An empty property name tells WPF bindings that every property changed, so an options
            // change raised by the service refreshes the whole view.
            DeviceOptionsService.DeviceOptionsChanged += (o, e) => OnPropertyChanged(string.Empty);
        }

        protected override string ViewName => ViewNames.OptionsView;
        public DeviceOptionsService DeviceOptionsService { get; }

        public bool AreEthnicitiesEnabled
        {
            get => DeviceOptionsService.DeviceOptions.EthnicitiesEnabled;
            set
            {
                if (value == DeviceOptionsService.DeviceOptions.EthnicitiesEnabled) return;
                DeviceOptionsService.DeviceOptions.EthnicitiesEnabled = value;
                // Disabling ethnicities also clears the Ethnicity patient field's mandatory flag,
                // so a disabled field cannot stay required; enabling leaves that flag untouched.
                if (!value)
                {
                    patientFieldListService.SetIsMandatory(PatientFieldEnum.Ethnicity, false, false);
                }
                OnPropertyChanged(nameof(AreEthnicitiesEnabled));
            }
        }
    }
}
