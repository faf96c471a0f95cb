/*
 * Backs a device view where the user picks which configuration categories (screeners, facilities,
 * description lists, options, patient fields, protocols) to send to the connected device, and then
 * uploads them. OnNavigatedTo and Expand call ResetIncludedItems, which reads the device's
 * capabilities and sets the default selection. UpdateCommand runs Update, which uploads each
 * selected category in a fixed order. It then calls UpdateDependingEntries, which brings device
 * options and patient fields back in line with the lists: it switches off what an empty list
 * cannot support and re-sends what a partial selection left behind. When options were sent, the
 * view collapses and the device is asked to reboot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Seldavex.Eris.Hardware;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;
using Prism.Commands;
using Prism.Regions;
using PatientField = Seldavex.Eris.Hardware.PatientField;

namespace Seldavex.Lordevan.Modules.DeviceCommunication.ViewModels
{
    /// <summary>
    /// Every Are*Included flag is read by both Update and the dependent-entry methods, so changing
    /// one flag changes both what is uploaded and what is reconciled afterwards.
    /// </summary>
    internal class UpdateConfigurationViewModel : NavigationViewModelBase
    {
        private readonly ListService<Screener> screenerListService;
        private readonly DeviceViewNavigationService navigationService;
        private readonly ListService<Facility> facilityListService;
        private readonly ListService<RiskFactorDescription> riskFactorDescriptionListService;
        private readonly ListService<EthnicityDescription> ethnicityDescriptionListService;
        private readonly ListService<Protocol> protocolListService;
        private readonly ListService<PhysicianDescription> physicianDescriptionListService;
        private readonly ListService<NurseryTypeDescription> nurseryTypeDescriptionListService;
        private readonly ListService<InsuranceDescription> insuranceDescriptionListService;
        private readonly IDialogPresenter dialogPresenter;

        /// <summary>
        /// View state: whether the selection panel is open, whether the last Update finished
        /// without an exception, and the IsUnlocked value that OnNavigatedTo sets to true.
        /// </summary>
        private bool isExpanded;
        private bool isUpdateComplete;
        private bool isUnlocked;

        /// <summary>
        /// User-editable selection flags; ResetIncludedItems gives them their defaults.
        /// </summary>
        private bool areScreenersIncluded;
        private bool areFacilitiesIncluded;
        private bool areRiskFactorsIncluded;
        private bool areEthnicitiesIncluded;
        private bool arePhysiciansIncluded;
        private bool areNurseryTypesIncluded;
        private bool areInsurancesIncluded;
        private bool areOptionsIncluded;
        private bool arePatientFieldsIncluded;
        private bool areProtocolsIncluded;
        /// <summary>
        /// Computed only in ResetIncludedItems, so it reflects the protocol list as it was when the
        /// panel was last reset or navigated to.
        /// </summary>
        private bool isProtocolListEmpty;

        /// <summary>
        /// Capability flags read from DeviceService in ResetIncludedItems; they decide the default
        /// of the matching Included flags.
        /// </summary>
        private bool areEthnicitiesSupported;
        private bool arePhysiciansSupported;
        private bool areNurseryTypesSupported;
        private bool areInsurancesSupported;
        private bool arePatientFieldsSupported;
        private bool isConfigurationUpdateSupported;
        private string deviceIconToolTip;

        public UpdateConfigurationViewModel(IDeviceService deviceService, ListService<Screener> screenerListService, DeviceViewNavigationService navigationService, ListService<Facility> facilityListService, ListService<RiskFactorDescription> riskFactorDescriptionListService, ListService<EthnicityDescription> ethnicityDescriptionListService, ListService<Protocol> protocolListService, ListService<PhysicianDescription> physicianDescriptionListService, ListService<NurseryTypeDescription> nurseryTypeDescriptionListService, ListService<InsuranceDescription> insuranceDescriptionListService, IDialogPresenter dialogPresenter)
        {
            this.screenerListService = screenerListService;
            this.navigationService = navigationService;
            this.facilityListService = facilityListService;
            this.riskFactorDescriptionListService = riskFactorDescriptionListService;
            this.ethnicityDescriptionListService = ethnicityDescriptionListService;
            this.protocolListService = protocolListService;
            this.physicianDescriptionListService = physicianDescriptionListService;
            this.nurseryTypeDescriptionListService = nurseryTypeDescriptionListService;
            this.insuranceDescriptionListService = insuranceDescriptionListService;
            this.dialogPresenter = dialogPresenter;

            DeviceService = deviceService;
            ExpandCommand = new DelegateCommand(Expand);
            CollapseCommand = new DelegateCommand(Collapse);

            // FromAsyncHandler wraps the Task-returning Update so the command awaits it instead of
            // discarding the task.
            UpdateCommand = DelegateCommand.FromAsyncHandler(Update);
        }

        protected override string ViewName => ViewNames.UpdateConfigurationView;

        public DelegateCommand ExpandCommand { get; }

        public DelegateCommand CollapseCommand { get; }

        public DelegateCommand UpdateCommand { get; }

        public IDeviceService DeviceService { get; }

        /// <summary>
        /// Captured from DeviceService on each navigation; when false, Expand does nothing and the
        /// tooltip reports that settings transfer is unsupported.
        /// </summary>
        public bool IsConfigurationUpdateSupported
        {
            get => isConfigurationUpdateSupported;
            private set => SetProperty(ref isConfigurationUpdateSupported, value);
        }

        public string DeviceIconToolTip
        {
            get => deviceIconToolTip;
            private set => SetProperty(ref deviceIconToolTip, value);
        }

        public bool IsUnlocked
        {
            get => isUnlocked;
            set => SetProperty(ref isUnlocked, value);
        }

        public bool AreScreenersIncluded
        {
            get => areScreenersIncluded;
            set => SetProperty(ref areScreenersIncluded, value);
        }

        public bool AreFacilitiesIncluded
        {
            get => areFacilitiesIncluded;
            set => SetProperty(ref areFacilitiesIncluded, value);
        }

        public bool AreRiskFactorsIncluded
        {
            get => areRiskFactorsIncluded;
            set => SetProperty(ref areRiskFactorsIncluded, value);
        }

        public bool AreEthnicitiesIncluded
        {
            get => areEthnicitiesIncluded;
            set => SetProperty(ref areEthnicitiesIncluded, value);
        }

        public bool ArePhysiciansIncluded
        {
            get => arePhysiciansIncluded;
            set => SetProperty(ref arePhysiciansIncluded, value);
        }

        public bool AreNurseryTypesIncluded
        {
            get => areNurseryTypesIncluded;
            set => SetProperty(ref areNurseryTypesIncluded, value);
        }

        public bool AreInsurancesIncluded
        {
            get => areInsurancesIncluded;
            set => SetProperty(ref areInsurancesIncluded, value);
        }

        public bool AreOptionsIncluded
        {
            get => areOptionsIncluded;
            set => SetProperty(ref areOptionsIncluded, value);
        }

        public bool ArePatientFieldsIncluded
        {
            get => arePatientFieldsIncluded;
            set => SetProperty(ref arePatientFieldsIncluded, value);
        }

        public bool AreProtocolsIncluded
        {
            get => areProtocolsIncluded;
            set => SetProperty(ref areProtocolsIncluded, value);
        }

        /// <summary>
        /// True when no protocol is both signed and active, which suppresses the protocol upload
        /// even if AreProtocolsIncluded is set.
        /// </summary>
        public bool IsProtocolListEmpty
        {
            get => isProtocolListEmpty;
            private set => SetProperty(ref isProtocolListEmpty, value);
        }

        public bool AreEthnicitiesSupported
        {
            get => areEthnicitiesSupported;
            private set => SetProperty(ref areEthnicitiesSupported, value);
        }

        public bool ArePhysiciansSupported
        {
            get => arePhysiciansSupported;
            private set => SetProperty(ref arePhysiciansSupported, value);
        }

        public bool AreNurseryTypesSupported
        {
            get => areNurseryTypesSupported;
            private set => SetProperty(ref areNurseryTypesSupported, value);
        }

        public bool AreInsurancesSupported
        {
            get => areInsurancesSupported;
            private set => SetProperty(ref areInsurancesSupported, value);
        }

        public bool ArePatientFieldsSupported
        {
            get => arePatientFieldsSupported;
            private set => SetProperty(ref arePatientFieldsSupported, value);
        }

        /// <summary>
        /// Set only after every upload and reconciliation step has completed; Expand and
        /// OnNavigatedTo clear it.
        /// </summary>
        public bool IsUpdateComplete
        {
            get => isUpdateComplete;
            set => SetProperty(ref isUpdateComplete, value);
        }

        public bool IsExpanded
        {
            get => isExpanded;
            set => SetProperty(ref isExpanded, value);
        }

        /// <summary>
        /// Each upload is awaited in turn, so an exception from any of them skips the later
        /// uploads, the reconciliation and the completion flag.
        /// </summary>
        private async Task Update()
        {
            if (AreScreenersIncluded)
            {
                // Only active screeners are sent; inactive ones remain in the list service.
                await DeviceService.UploadScreenersAsync(screenerListService.Items.Where(model => model.IsActive));
            }

            if (AreFacilitiesIncluded)
            {
                // The same facility list is sent twice, once as facilities and once as birth
                // facilities; UpdateBirthFacilityDepeningEntries relies on AreFacilitiesIncluded
                // for this reason.
                await DeviceService.UploadFacilitiesAsync(facilityListService.Items);
                await DeviceService.UploadBirthFacilitiesAsync(facilityListService.Items);
            }

            if (AreRiskFactorsIncluded)
            {
                await DeviceService.UploadRiskFactorDescriptionsAsync(riskFactorDescriptionListService.Items);
            }

            if (AreEthnicitiesIncluded)
            {
                await DeviceService.UploadEthnicityDescriptionsAsync(ethnicityDescriptionListService.Items);
            }

            if (ArePhysiciansIncluded)
            {
                await DeviceService.UploadPhysiciansAsync(physicianDescriptionListService.Items);
            }

            if (AreNurseryTypesIncluded)
            {
                await DeviceService.UploadNurseryTypesAsync(nurseryTypeDescriptionListService.Items);
            }

            if (AreInsurancesIncluded)
            {
                await DeviceService.UploadInsurancesAsync(insuranceDescriptionListService.Items);
            }

            if (AreOptionsIncluded)
            {
                await DeviceService.UploadOptionsAsync();
            }

            if (ArePatientFieldsIncluded)
            {
                // Mandatory and visible field settings are sent together, so the patient-field
                // flag covers both.
                await DeviceService.UploadMandatoryFieldsAsync();
                await DeviceService.UploadVisibleFieldsAsync();
            }

            if (!IsProtocolListEmpty && AreProtocolsIncluded)
            {
                // Only signed and active protocols qualify, and GroupBy keeps the first one for
                // each Name in list order. For example, two qualifying protocols named "A"
                // followed by one named "B" send the first "A" and "B".
                var activeAndSignedProtocols = protocolListService.Items.Where(p => p.IsSigned && p.IsActive)
                                                                        .GroupBy(p => p.Name)
                                                                        .Select(group => group.First());
                await DeviceService.UploadProtocolsAsync(activeAndSignedProtocols);
            }

            // Runs after the main uploads so that it can compare what was just sent with what the
            // device's options and fields still need.
            await UpdateDependingEntries();

            IsUpdateComplete = true;

            // A reboot is requested only when options were sent; collapsing first closes the panel
            // before the device goes away.
            if (AreOptionsIncluded)
            {
                Collapse();
                DeviceService.RequestReboot();
            }
        }

        /// <summary>
        /// The calls are awaited one after another, so any dialogs they show appear one at a time
        /// in this order.
        /// </summary>
        private async Task UpdateDependingEntries()
        {
            await UpdateEthnicityDependingEntries();
            await UpdatePhysicianDepeningEntries();
            await UpdateNurseryTypeDependingEntries();
            await UpdateInsuranceDependingEntries();
            await UpdateBirthFacilityDepeningEntries();
            await UpdateTestFieldDependingEntries();
        }

        /// <summary>
        /// Keeps the ethnicity dialog option and the Ethnicity patient field consistent with the
        /// ethnicity list, even when only some of the three related categories were selected.
        /// </summary>
        private async Task UpdateEthnicityDependingEntries()
        {
            // Nothing needs reconciling when the three flags agree and either nothing was sent, or
            // everything was sent with a non-empty list. If all three are true but the list is
            // empty, execution falls through to the disabling branch.
            if (AreEthnicitiesIncluded == AreOptionsIncluded && AreEthnicitiesIncluded == ArePatientFieldsIncluded)
            {
                if (!AreEthnicitiesIncluded || ethnicityDescriptionListService.Items.Any())
                {
                    return;
                }
            }

            // With an empty list the device must not prompt for ethnicity. The option and both
            // field flags are switched off wherever DeviceService reports them as set, and the
            // user is told only if something actually changed.
            if (!ethnicityDescriptionListService.Items.Any())
            {
                bool isConfigurationChanged = false;
                if (DeviceService.IsOptionEnabled(Option.EthnicityDialog))
                {
                    await DeviceService.UploadOptionAsync(Option.EthnicityDialog, false);
                    isConfigurationChanged = true;
                }

                if (DeviceService.IsPatientFieldMandatory(PatientField.Ethnicity))
                {
                    await DeviceService.UploadMandatoryFieldAsync(PatientField.Ethnicity, false);
                    isConfigurationChanged = true;
                }

                if (DeviceService.IsPatientFieldVisible(PatientField.Ethnicity))
                {
                    await DeviceService.UploadVisibleFieldAsync(PatientField.Ethnicity, false);
                    isConfigurationChanged = true;
                }

                if (isConfigurationChanged)
                {
                    await dialogPresenter.ShowGenericDialog(Strings.UpdateConfiguration_ConfigurationChanges_Header, Strings.UpdateConfiguration_EthnicityDisabled_Body, string.Empty, Strings.Dialog_Button_Ok);
                }
            }
            else
            {
                // When options were not part of this update, the current ethnicity option value is
                // sent again on its own so the device has it alongside the other ethnicity data.
                if (!AreOptionsIncluded)
                {
                    await DeviceService.UploadOptionAsync(Option.EthnicityDialog, DeviceService.IsOptionEnabled(Option.EthnicityDialog));
                }

                // Likewise, when patient fields were skipped, the current mandatory and visible
                // values for Ethnicity are sent on their own.
                if (!ArePatientFieldsIncluded)
                {
                    await DeviceService.UploadMandatoryFieldAsync(PatientField.Ethnicity, DeviceService.IsPatientFieldMandatory(PatientField.Ethnicity));
                    await DeviceService.UploadVisibleFieldAsync(PatientField.Ethnicity, DeviceService.IsPatientFieldVisible(PatientField.Ethnicity));
                }

                // The list is sent here only when the user left it out but the device will show
                // the ethnicity dialog, so that the dialog has entries to offer.
                if (!AreEthnicitiesIncluded && DeviceService.IsOptionEnabled(Option.EthnicityDialog))
                {
                    await DeviceService.UploadEthnicityDescriptionsAsync(ethnicityDescriptionListService.Items);
                }
            }
        }

        /// <summary>
        /// Physician list against the Physician patient field; the delegate uploads the list only
        /// if UpdateListDependingEntries decides it is needed.
        /// </summary>
        private Task UpdatePhysicianDepeningEntries()
        {
            return UpdateListDependingEntries(ArePhysiciansIncluded, physicianDescriptionListService.Items, PatientField.Physician, Strings.UpdateConfiguration_PhysicianDisabled_Body, () => DeviceService.UploadPhysiciansAsync(physicianDescriptionListService.Items));
        }

        private Task UpdateNurseryTypeDependingEntries()
        {
            return UpdateListDependingEntries(AreNurseryTypesIncluded, nurseryTypeDescriptionListService.Items, PatientField.NurseryType, Strings.UpdateConfiguration_NurseryTypesDisabled_Body, () => DeviceService.UploadNurseryTypesAsync(nurseryTypeDescriptionListService.Items));
        }

        private Task UpdateInsuranceDependingEntries()
        {
            return UpdateListDependingEntries(AreInsurancesIncluded, insuranceDescriptionListService.Items, PatientField.Insurance, Strings.UpdateConfiguration_InsurancesDisabled_Body, () => DeviceService.UploadInsurancesAsync(insuranceDescriptionListService.Items));
        }

        /// <summary>
        /// Birth facilities come from the facility list and are gated by AreFacilitiesIncluded,
        /// matching the paired upload in Update.
        /// </summary>
        private Task UpdateBirthFacilityDepeningEntries()
        {
            return UpdateListDependingEntries(AreFacilitiesIncluded, facilityListService.Items, PatientField.BirthFacility, Strings.UpdateConfiguration_BirthFacilitiesDisabled_Body, () => DeviceService.UploadBirthFacilitiesAsync(facilityListService.Items));
        }

        /// <summary>
        /// Generic form of the ethnicity logic for lists that have only a patient field and no
        /// option. The items are enumerated by Any, and uploadItemsTask defers the list upload so
        /// it runs only when needed.
        /// </summary>
        private async Task UpdateListDependingEntries<T>(bool isListIncluded, IEnumerable<T> items, PatientField patientField, string configurationChangedMessage, Func<Task> uploadItemsTask)
        {
            bool hasAnyListEntries = items.Any();
            // Example: list included, patient fields included, empty list gives false here, so the
            // field gets switched off below. List and patient fields both excluded gives true, so
            // the method returns.
            if (AreDepeningOptionsSet(isListIncluded, ArePatientFieldsIncluded, hasAnyListEntries))
            {
                return;
            }

            // Read before any upload in this method, so the re-sends below use the values
            // DeviceService reported at entry.
            bool isMandatory = DeviceService.IsPatientFieldMandatory(patientField);
            bool isVisible = DeviceService.IsPatientFieldVisible(patientField);

            // An empty list cannot back a required or shown field, so whichever of the two is set
            // is cleared, followed by one dialog if either was cleared.
            if (!hasAnyListEntries)
            {
                bool isConfigurationChanged = false;
                if (isMandatory)
                {
                    await DeviceService.UploadMandatoryFieldAsync(patientField, false);
                    isConfigurationChanged = true;
                }

                if (isVisible)
                {
                    await DeviceService.UploadVisibleFieldAsync(patientField, false);
                    isConfigurationChanged = true;
                }

                if (isConfigurationChanged)
                {
                    await dialogPresenter.ShowGenericDialog(Strings.UpdateConfiguration_ConfigurationChanges_Header, configurationChangedMessage, string.Empty, Strings.Dialog_Button_Ok);
                }
            }
            else
            {
                // Patient fields were not part of this update, so the current values for this
                // single field are sent explicitly.
                if (!ArePatientFieldsIncluded)
                {
                    await DeviceService.UploadMandatoryFieldAsync(patientField, isMandatory);
                    await DeviceService.UploadVisibleFieldAsync(patientField, isVisible);
                }

                // The list is sent here only if the user left it out and the field is mandatory or
                // visible, meaning the device needs entries for it.
                if (!isListIncluded && (isMandatory || isVisible))
                {
                    await uploadItemsTask();
                }
            }
        }

        /// <summary>
        /// True when the list flag equals the patient-field flag and either the list was not sent
        /// or it has entries. For example (true, true, false) returns false and (false, false, any)
        /// returns true.
        /// </summary>
        private static bool AreDepeningOptionsSet(bool isListIncluded, bool arePatientFieldsIncluded, bool hasAnyListEntries)
        {
            return isListIncluded == arePatientFieldsIncluded && (!isListIncluded || hasAnyListEntries);
        }

        /// <summary>
        /// Reconciles the test-fields, testing and screener dialog options with the active-screener
        /// and facility lists. It works like the ethnicity method, but the screener-login option
        /// also takes part in the skip test.
        /// </summary>
        private async Task UpdateTestFieldDependingEntries()
        {
            // Only active screeners count, matching the filter used when screeners are uploaded.
            bool anyScreeners = screenerListService.Items.Any(model => model.IsActive);
            bool hasAnyFacilities = facilityListService.Items.Any();

            bool isScreenerLoginEnabled = DeviceService.IsOptionEnabled(Option.ScreenerDialog);

            // Returns early only when the options, screener and facility flags and the
            // screener-login option all agree. For example, all four true with active screeners
            // and facilities present returns here. All four false returns too.
            if (AreOptionsIncluded == AreScreenersIncluded && AreOptionsIncluded == AreFacilitiesIncluded && AreOptionsIncluded == isScreenerLoginEnabled)
            {
                if (!AreOptionsIncluded || (anyScreeners && hasAnyFacilities))
                {
                    return;
                }
            }

            bool areTestFieldsEnabled = DeviceService.IsOptionEnabled(Option.TestFieldsDialog);

            // Missing active screeners or missing facilities disables the test-fields and testing
            // dialogs. Screener login is disabled only when active screeners are missing, so
            // having no facilities alone leaves it on.
            if (!anyScreeners || !hasAnyFacilities)
            {
                bool isConfigurationChanged = false;
                if (areTestFieldsEnabled)
                {
                    // These option uploads run even if AreOptionsIncluded is false, since the
                    // device setting must change whenever the lists cannot support it.
                    await DeviceService.UploadOptionAsync(Option.TestFieldsDialog, false);
                    isConfigurationChanged = true;
                }

                if (DeviceService.IsOptionEnabled(Option.OshaTestingDialog))
                {
                    await DeviceService.UploadOptionAsync(Option.OshaTestingDialog, false);
                    isConfigurationChanged = true;
                }

                if (isScreenerLoginEnabled && !anyScreeners)
                {
                    await DeviceService.UploadOptionAsync(Option.ScreenerDialog, false);
                    isConfigurationChanged = true;
                }

                if (isConfigurationChanged)
                {
                    await dialogPresenter.ShowGenericDialog(Strings.UpdateConfiguration_ConfigurationChanges_Header, Strings.UpdateConfiguration_TestsFieldsDisabled_Body, string.Empty, Strings.Dialog_Button_Ok);
                }
            }
            else
            {
                // Both lists have entries here. Active screeners are sent when options were sent,
                // a dialog that uses them is enabled, and the user left screeners out.
                if (AreOptionsIncluded && (areTestFieldsEnabled || isScreenerLoginEnabled) && !AreScreenersIncluded)
                {
                    await DeviceService.UploadScreenersAsync(screenerListService.Items.Where(model => model.IsActive));
                }

                // Facilities are sent only for the test-fields dialog, and birth facilities are
                // not included in this upload.
                if (AreOptionsIncluded && areTestFieldsEnabled && !AreFacilitiesIncluded)
                {
                    await DeviceService.UploadFacilitiesAsync(facilityListService.Items);
                }
            }
        }

        private void Collapse()
        {
            IsExpanded = false;
        }

        /// <summary>
        /// Each opening resets the selection to its defaults and clears the previous completion
        /// state, so an earlier run does not carry over.
        /// </summary>
        private void Expand()
        {
            if (!IsConfigurationUpdateSupported)
            {
                return;
            }

            ResetIncludedItems();

            IsExpanded = true;
            IsUpdateComplete = false;
        }

        /// <summary>
        /// Subscribes to ConnectionLost for as long as this view is shown; OnNavigatedFrom removes
        /// the handler.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            DeviceService.ConnectionLost += DeviceServiceOnConnectionLost;

            ResetIncludedItems();

            IsExpanded = false;
            IsUpdateComplete = false;
            IsUnlocked = true;

            // Read once per navigation; the value is not refreshed while the view stays open.
            IsConfigurationUpdateSupported = DeviceService.IsConfigurationUpdateSupported;
            DeviceIconToolTip = IsConfigurationUpdateSupported ? Strings.DeviceCommunication_DeviceIcon_ReadyToTransferSettingsToolTip : Strings.DeviceCommunication_DeviceIcon_SettingsTransferUnsupportedToolTip;
        }

        /// <summary>
        /// The supported flags must be set before the included flags, because several included
        /// flags copy them.
        /// </summary>
        private void ResetIncludedItems()
        {
            IsProtocolListEmpty = !protocolListService.Items.Where(protocol => protocol.IsSigned).Any(protocol => protocol.IsActive);

            AreEthnicitiesSupported = DeviceService.IsSupported(Enumerations.DeviceCapability.Ethnicity);
            ArePhysiciansSupported = DeviceService.IsSupported(Enumerations.DeviceCapability.Physicians);
            AreNurseryTypesSupported = DeviceService.IsSupported(Enumerations.DeviceCapability.NurseryTypes);
            AreInsurancesSupported = DeviceService.IsSupported(Enumerations.DeviceCapability.Insurances);
            // Patient fields count as supported if the device reports either the basic or the
            // additional patient-field capability.
            ArePatientFieldsSupported = DeviceService.IsSupported(Enumerations.DeviceCapability.PatientFields) || DeviceService.IsSupported(Enumerations.DeviceCapability.AdditionalPatientFields);

            // By default all core categories and options are selected, optional lists only when
            // the device supports them, and protocols are never selected.
            AreScreenersIncluded = true;
            AreFacilitiesIncluded = true;
            AreRiskFactorsIncluded = true;
            AreEthnicitiesIncluded = AreEthnicitiesSupported;
            ArePhysiciansIncluded = ArePhysiciansSupported;
            AreNurseryTypesIncluded = AreNurseryTypesSupported;
            AreInsurancesIncluded = AreInsurancesSupported;
            AreOptionsIncluded = true;
            ArePatientFieldsIncluded = ArePatientFieldsSupported;
            AreProtocolsIncluded = false;
        }

        /// <summary>
        /// Losing the connection refreshes the device view through the navigation service, leaving
        /// this view's state as it was.
        /// </summary>
        private void DeviceServiceOnConnectionLost(object sender, EventArgs e)
        {
            navigationService.RefreshDeviceView();
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Unsubscribing before the base call mirrors the order used in OnNavigatedTo.
            DeviceService.ConnectionLost -= DeviceServiceOnConnectionLost;

            base.OnNavigatedFrom(navigationContext);
        }
    }
}
