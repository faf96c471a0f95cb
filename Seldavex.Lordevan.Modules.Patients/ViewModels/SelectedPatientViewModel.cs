/*
 * Backs the selected-patient screen: it shows the test, details and contact tabs, and edits one
 * patient through the record service's editing copy. When that copy changes, EditingPatientChanged
 * loads every Validated property from it. Each setter checks its value against the mandatory-field
 * settings and records the result in a per-property error dictionary, which is exposed through
 * INotifyDataErrorInfo. Dates are pushed to the service as they are set, and the
 * reason-not-screened value as it changes; other fields are written back only in SaveChanges.
 * Saving is held off until the asynchronous patient-ID check reports Ok.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Prism.Commands;
using Seldavex.Lordevan.Utilities;
using System.Threading.Tasks;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.Atlas.Extensions;
using Seldavex.Lordevan.Services.TestsPresenting;
using Seldavex.Lordevan.Services.Patients;
using Seldavex.Lordevan.Translations.Properties;
using Prism.Mvvm;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.PrintDialogInterface;
using Seldavex.Lordevan.Services.Accounts;
using Seldavex.Lordevan.Services.EditMode;
using Seldavex.Lordevan.Services.Integration;

namespace Seldavex.Lordevan.Modules.Patients.ViewModels
{
    /// <summary>
    /// Combines tab and command state with a form of edit fields. Errors are kept per property name
    /// so that WPF bindings can show them next to each field, and HasErrors reflects all of them at
    /// once.
    /// </summary>
    internal class SelectedPatientViewModel : NavigationViewModelBase, INotifyDataErrorInfo
    {
        private readonly IDialogPresenter dialogPresenter;
        private readonly IPrintDialogPresenter printDialogPresenter;
        private readonly ReportService reportService;
        private readonly INotificationService notificationService;
        /// <summary>
        /// Raises PatientUpdated for stored patients; the constructor subscribes to it so that a
        /// change to the shown patient reloads it through the record service.
        /// </summary>
        private readonly PatientDataStore patientDataStore;
        /// <summary>
        /// Drives the three Is...Visible flags; only the SelectedTabItem setter keeps them in step.
        /// </summary>
        private SelectedPatientTabItem selectedTabItem;
        private bool isTestListVisible;
        private bool isPatientInformationVisible;
        private bool isContactInformationVisible;
        /// <summary>
        /// These fields hold the values being edited. Each is filled from the editing record in
        /// EditingPatientChanged; the date fields and the patient ID go to the service from their
        /// setters, while plain fields reach the record only when SaveChanges copies them.
        /// </summary>
        private string validatedPatientId;
        private DateTime? validatedBirthDate;
        private DateTime? validatedExpectedBirthDate;
        private DateTime? validatedTimeOfBirth;
        private DateTime? validatedMothersBirthDate;
        /// <summary>
        /// Written straight to the editing record by its setter; its screener and facility are
        /// written only by ValidateReasonNotScreened, and only when the reason is set and both are
        /// filled.
        /// </summary>
        private ReasonNotScreened validatedReasonNotScreened;
        private string validatedReasonNotScreenedScreener;
        private string validatedReasonNotScreenedFacility;
        private string validatedLastName;
        private string validatedFirstName;
        private Gender validatedGender;
        private bool? validatedHasScreeningConsent;
        private bool? validatedHasTrackingConsent;
        private string validatedTrackingId;
        private BirthOrder validatedBirthOrder;
        /// <summary>
        /// Validation truncates this to an int, so any weight below one gram counts as missing when
        /// the field is mandatory.
        /// </summary>
        private double validatedBirthWeightInGrams;
        private string validatedGestationalAge;
        private string validatedRace;
        private string validatedEthnicity;
        private string validatedBirthFacility;
        private string validatedNurseryType;
        private string validatedInsurance;
        private string validatedPrimaryCareProvider;
        private string validatedRegionalUniqueId;
        private string validatedTrackingVariable1;
        private string validatedMothersId;
        private string validatedMothersLastName;
        private string validatedMothersFirstName;
        private string validatedMothersMaidenName;
        private string validatedAddressLine1;
        private string validatedAddressLine2;
        private string validatedCity;
        private string validatedZipPostalCode;
        private string validatedStateProvinceRegion;
        /// <summary>
        /// Zero is treated as no country chosen by ValidateCountryId.
        /// </summary>
        private int validatedCountryId;
        private string validatedPhoneNumber;
        private string validatedMothersEmail;
        private string validatedLanguage;
        private string validatedMothersRace;
        private string validatedEducationLevel;
        private bool? validatedMothersWIC;
        private bool? validatedMothersADA;
        private string validatedMothersVisualOralLanguage;
        private string validatedAlternateContactLastName;
        private string validatedAlternateContactFirstName;
        private string validatedAlternateContactAddressLine1;
        private string validatedAlternateContactAddressLine2;
        private string validatedAlternateContactCity;
        private string validatedAlternateContactZipPostalCode;
        private string validatedAlternateContactStateProvinceRegion;
        private string validatedAlternateContactPhoneNumber;
        private string validatedAlternateContactLanguage;
        private string validatedAlternateContactRelationship;
        /// <summary>
        /// Both observers are kept in fields so they stay referenced for the life of the view
        /// model; one reacts to a new editing record, the other to the editing flag.
        /// </summary>
        private PropertyObserver<PatientRecordService> recordServiceObserver;
        private PropertyObserver<PatientRecordService> isEditingObserver;
        /// <summary>
        /// Gates SaveChanges: ValidatePatientId turns it off while an ID check runs or fails, and
        /// SaveChanges turns it off for the length of a save.
        /// </summary>
        private bool canSaveChanges;
        /// <summary>
        /// Copy of PatientRecordService.IsEditing taken in IsEditingChanged; the Back command and
        /// the missing-field focus request read it.
        /// </summary>
        private bool isEditing;

        /// <summary>
        /// Numbers the ID checks; only the latest one sets the service's ID and shows its result.
        /// </summary>
        private int patientIdCheck;
        /// <summary>
        /// Held by the worker-thread part of ValidatePatientId so that only one check at a time can
        /// set the service's ID.
        /// </summary>
        private readonly object patientIdCheckLock = new object();

        /// <summary>
        /// At most one message per property name; PostValidationError replaces it, and HasErrors is
        /// true while any entry remains.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> errors = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Maps a property name to the field whose mandatory setting ValidateStringValue and
        /// ValidateBoolValue look up. Any new string or bool? property validated through those
        /// helpers needs an entry here, because they read it with the indexer, which throws
        /// KeyNotFoundException for a missing name.
        /// </summary>
        private static readonly Dictionary<string, PatientDetailFieldEnum> fieldProperties = new Dictionary<string, PatientDetailFieldEnum>
        {
            { nameof(ValidatedLastName), PatientDetailFieldEnum.LastName },
            { nameof(ValidatedFirstName), PatientDetailFieldEnum.FirstName },
            { nameof(ValidatedGender), PatientDetailFieldEnum.Gender },
            { nameof(ValidatedHasScreeningConsent), PatientDetailFieldEnum.HasScreeningConsent },
            { nameof(ValidatedHasTrackingConsent), PatientDetailFieldEnum.HasTrackingConsent },
            { nameof(ValidatedTrackingId), PatientDetailFieldEnum.TrackingId },
            { nameof(ValidatedBirthOrder), PatientDetailFieldEnum.BirthOrder },
            { nameof(ValidatedBirthWeightInGrams), PatientDetailFieldEnum.BirthWeight },
            { nameof(ValidatedGestationalAge), PatientDetailFieldEnum.GestationalAge },
            { nameof(ValidatedRace), PatientDetailFieldEnum.Race },
            { nameof(ValidatedEthnicity), PatientDetailFieldEnum.Ethnicity },
            { nameof(ValidatedBirthFacility), PatientDetailFieldEnum.BirthFacility },
            { nameof(ValidatedNurseryType), PatientDetailFieldEnum.NurseryType },
            { nameof(ValidatedInsurance), PatientDetailFieldEnum.Insurance },
            { nameof(ValidatedPrimaryCareProvider), PatientDetailFieldEnum.PrimaryCareProvider },
            { nameof(ValidatedRegionalUniqueId), PatientDetailFieldEnum.RegionalUniqueId },
            { nameof(ValidatedTrackingVariable1), PatientDetailFieldEnum.TrackingVariable1 },
            { nameof(ValidatedMothersId), PatientDetailFieldEnum.MothersId },
            { nameof(ValidatedMothersLastName), PatientDetailFieldEnum.MothersLastName },
            { nameof(ValidatedMothersFirstName), PatientDetailFieldEnum.MothersFirstName },
            { nameof(ValidatedMothersMaidenName), PatientDetailFieldEnum.MothersMaidenName },
            { nameof(ValidatedAddressLine1), PatientDetailFieldEnum.AddressLine1 },
            { nameof(ValidatedAddressLine2), PatientDetailFieldEnum.AddressLine2 },
            { nameof(ValidatedCity), PatientDetailFieldEnum.City },
            { nameof(ValidatedZipPostalCode), PatientDetailFieldEnum.ZipPostalCode },
            { nameof(ValidatedStateProvinceRegion), PatientDetailFieldEnum.StateProvinceRegion },
            { nameof(ValidatedCountryId), PatientDetailFieldEnum.CountryId },
            { nameof(ValidatedPhoneNumber), PatientDetailFieldEnum.PhoneNumber },
            { nameof(ValidatedMothersEmail), PatientDetailFieldEnum.Email },
            { nameof(ValidatedLanguage), PatientDetailFieldEnum.Language },
            { nameof(ValidatedMothersRace), PatientDetailFieldEnum.MothersRace },
            { nameof(ValidatedEducationLevel), PatientDetailFieldEnum.EducationLevel },
            { nameof(ValidatedMothersWIC), PatientDetailFieldEnum.MothersWIC },
            { nameof(ValidatedMothersADA), PatientDetailFieldEnum.MothersADA },
            { nameof(ValidatedMothersVisualOralLanguage), PatientDetailFieldEnum.MothersVisualOralLanguage },
            { nameof(ValidatedAlternateContactLastName), PatientDetailFieldEnum.AlternateContactLastName },
            { nameof(ValidatedAlternateContactFirstName), PatientDetailFieldEnum.AlternateContactFirstName },
            { nameof(ValidatedAlternateContactAddressLine1), PatientDetailFieldEnum.AlternateContactAddressLine1 },
            { nameof(ValidatedAlternateContactAddressLine2), PatientDetailFieldEnum.AlternateContactAddressLine2 },
            { nameof(ValidatedAlternateContactCity), PatientDetailFieldEnum.AlternateContactCity },
            { nameof(ValidatedAlternateContactZipPostalCode), PatientDetailFieldEnum.AlternateContactZipPostalCode },
            { nameof(ValidatedAlternateContactStateProvinceRegion), PatientDetailFieldEnum.AlternateContactStateProvinceRegion },
            { nameof(ValidatedAlternateContactPhoneNumber), PatientDetailFieldEnum.AlternateContactPhoneNumber },
            { nameof(ValidatedAlternateContactLanguage), PatientDetailFieldEnum.AlternateContactLanguage },
            { nameof(ValidatedAlternateContactRelationship), PatientDetailFieldEnum.AlternateContactRelationship },
        };

        /// <summary>
        /// Raised by every PostValidationError call, even when the message did not change, so bound
        /// controls ask GetErrors again.
        /// </summary>
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        /// <summary>
        /// Raised after loading a record in edit mode with highlighting on, and after a save that
        /// left errors, so the view can move focus to a missing field.
        /// </summary>
        public event EventHandler<EventArgs> MissingFieldValueFocusRequested;

        /// <summary>
        /// The order matters. The record service is stored before the observers are created, so
        /// their handlers can read it. The code lists are set to include an empty entry before
        /// binding. The tab flags are set before the commands exist.
        /// </summary>
        public SelectedPatientViewModel(
            PatientRecordService patientRecordService,
            TestService testService,
            RiskFactorListViewModel riskFactorListViewModel,
            FacilityListViewModel facilityListViewModel,
            ScreenerListViewModel screenerListViewModel,
            CodeTextBaseListViewModel<EthnicityDescription> ethnicityListViewModel,
            CodeTextBaseListViewModel<EducationLevelDescription> educationLevelListViewModel,
            CodeTextBaseListViewModel<InsuranceDescription> insuranceListViewModel,
            CodeTextBaseListViewModel<LanguageDescription> languageListViewModel,
            CodeTextBaseListViewModel<NurseryTypeDescription> nurseryTypeListViewModel,
            CodeTextBaseListViewModel<RaceDescription> raceListViewModel,
            CodeTextBaseListViewModel<PhysicianDescription> physicianListViewModel,
            CodeTextBaseListViewModel<VisualOralLanguageDescription> visualOralLanguageListViewModel,
            CodeTextBaseListViewModel<RelationshipDescription> relationshipListViewModel,
            IDialogPresenter dialogPresenter,
            IPrintDialogPresenter printDialogPresenter,
            IAccountVerifierService accountVerifierService,
            ReportService reportService,
            CountryIdListViewModel countryIdListViewModel,
            PatientDetailFieldListService patientDetailFieldListService,
            INotificationService notificationService,
            TortugaIntegrationService tortugaIntegrationService,
            PatientDataStore patientDataStore
            )
        {
            this.dialogPresenter = dialogPresenter;
            this.printDialogPresenter = printDialogPresenter;
            this.reportService = reportService;
            this.notificationService = notificationService;
            this.patientDataStore = patientDataStore;

            PatientRecordService = patientRecordService;
            // Subscribed once here; as shown, the handler is never removed, so the data store
            // keeps this view model alive.
            this.patientDataStore.PatientUpdated += HandlePatientUpdates;

            TestService = testService;
            RiskFactorListViewModel = riskFactorListViewModel;
            FacilityListViewModel = facilityListViewModel;
            ScreenerListViewModel = screenerListViewModel;
            EthnicityListViewModel = ethnicityListViewModel;
            // IncludeEmpty is turned on for each code list so an optional field can be cleared
            // back to no choice; the facility, screener, risk-factor and country lists are left as
            // they come.
            EthnicityListViewModel.IncludeEmpty = true;
            EducationLevelListViewModel = educationLevelListViewModel;
            EducationLevelListViewModel.IncludeEmpty = true;
            InsuranceListViewModel = insuranceListViewModel;
            InsuranceListViewModel.IncludeEmpty = true;
            LanguageListViewModel = languageListViewModel;
            LanguageListViewModel.IncludeEmpty = true;
            NurseryTypeListViewModel = nurseryTypeListViewModel;
            NurseryTypeListViewModel.IncludeEmpty = true;
            RaceListViewModel = raceListViewModel;
            RaceListViewModel.IncludeEmpty = true;
            PhysicianListViewModel = physicianListViewModel;
            PhysicianListViewModel.IncludeEmpty = true;
            VisualOralLanguageListViewModel = visualOralLanguageListViewModel;
            VisualOralLanguageListViewModel.IncludeEmpty = true;
            RelationshipListViewModel = relationshipListViewModel;
            RelationshipListViewModel.IncludeEmpty = true;
            AccountVerifierService = accountVerifierService;
            PatientDetailFieldListService = patientDetailFieldListService;
            CountryIdListViewModel = countryIdListViewModel;
            TortugaIntegrationService = tortugaIntegrationService;

            // The SelectedTabItem setter returns early when the value is unchanged, so the three
            // flags are set explicitly below rather than relying on it.
            SelectedTabItem = SelectedPatientTabItem.TestResults;
            IsTestListVisible = SelectedTabItem == SelectedPatientTabItem.TestResults;
            IsPatientInformationVisible = SelectedTabItem == SelectedPatientTabItem.PatientDetails;
            IsContactInformationVisible = SelectedTabItem == SelectedPatientTabItem.ContactInformation;

            // Delete and Edit depend on account rights read when the command is queried. Back is
            // blocked while editing. Cancel, Save and Print have no predicate; SaveChanges checks
            // its own guards.
            DeletePatientCommand = new DelegateCommand(DeletePatient, () => AccountVerifierService.CanDeletePatients);
            EditPatientCommand = new DelegateCommand(EditPatient, () => AccountVerifierService.CanEditPatients);
            CancelCommand = new DelegateCommand(Cancel);
            BackCommand = new DelegateCommand(Back, () => !isEditing);
            SaveChangesCommand = new DelegateCommand(SaveChanges);
            PrintCommand = new DelegateCommand(Print);
            // Enabled only while the integration service reports IsTortugaRunning.
            StartMeasurementCommand = new DelegateCommand(StartMeasurement, () => TortugaIntegrationService.IsTortugaRunning);

            // Any property change on the integration service, whatever its name, makes the Start
            // Measurement button query its predicate again.
            TortugaIntegrationService.PropertyChanged += (_, __) => StartMeasurementCommand.RaiseCanExecuteChanged();

            // Runs EditingPatientChanged whenever the service's EditingPatientRecord changes,
            // which loads the form fields from the new record or resets them.
            recordServiceObserver = new PropertyObserver<PatientRecordService>(patientRecordService)
                .RegisterHandler(service => service.EditingPatientRecord, EditingPatientChanged);

            // Runs IsEditingChanged when the service enters or leaves edit mode, which locks the
            // test results tab and refreshes Back.
            isEditingObserver = new PropertyObserver<PatientRecordService>(patientRecordService)
                .RegisterHandler(service => service.IsEditing, IsEditingChanged);

            ((INotifyPropertyChanged)PatientDetailFieldListService.Items).PropertyChanged += (_, __) =>
            {
                // Any change to the field configuration list can alter which sections and tabs
                // show, so every dependent read-only property is raised together.
                OnPropertyChanged(nameof(AreNotesVisible));
                OnPropertyChanged(nameof(IsRiskFactorExpanderVisible));
                OnPropertyChanged(nameof(AreMotherInformationVisible));
                OnPropertyChanged(nameof(AreAlternateContactInformationVisible));
                OnPropertyChanged(nameof(TabItems));
            };
        }

        /// <summary>
        /// Exposed so the view can bind straight to the services and list view models passed in.
        /// </summary>
        public PatientRecordService PatientRecordService { get; }
        public TestService TestService { get; }
        public RiskFactorListViewModel RiskFactorListViewModel { get; }
        public FacilityListViewModel FacilityListViewModel { get; }
        public ScreenerListViewModel ScreenerListViewModel { get; }
        public CodeTextBaseListViewModel<EthnicityDescription> EthnicityListViewModel { get; }
        public CodeTextBaseListViewModel<EducationLevelDescription> EducationLevelListViewModel { get; }
        public CodeTextBaseListViewModel<InsuranceDescription> InsuranceListViewModel { get; }
        public CodeTextBaseListViewModel<LanguageDescription> LanguageListViewModel { get; }
        public CodeTextBaseListViewModel<NurseryTypeDescription> NurseryTypeListViewModel { get; }
        public CodeTextBaseListViewModel<RaceDescription> RaceListViewModel { get; }
        public CodeTextBaseListViewModel<PhysicianDescription> PhysicianListViewModel { get; }
        public CodeTextBaseListViewModel<VisualOralLanguageDescription> VisualOralLanguageListViewModel { get; }
        public CodeTextBaseListViewModel<RelationshipDescription> RelationshipListViewModel { get; }
        public IAccountVerifierService AccountVerifierService { get; }
        public PatientDetailFieldListService PatientDetailFieldListService { get; }
        public CountryIdListViewModel CountryIdListViewModel { get; }
        public TortugaIntegrationService TortugaIntegrationService { get; }

        /// <summary>
        /// Holds at most the test results tab, filled by DisableTestResultsTab while editing.
        /// </summary>
        public ObservableCollection<SelectedPatientTabItem> DisabledTabItems { get; } = new ObservableCollection<SelectedPatientTabItem>();

        public DelegateCommand DeletePatientCommand { get; }
        public DelegateCommand EditPatientCommand { get; }
        public DelegateCommand CancelCommand { get; }
        public DelegateCommand BackCommand { get; }
        public DelegateCommand SaveChangesCommand { get; }
        public DelegateCommand PrintCommand { get; }
        public DelegateCommand StartMeasurementCommand { get; }

        /// <summary>
        /// Passes the setting through; its change notice comes from the Items handler set up in the
        /// constructor.
        /// </summary>
        public bool AreNotesVisible => PatientDetailFieldListService.AreNotesVisible;

        /// <summary>
        /// Read by SaveChanges as its guard; the view may also bind to it to disable the save
        /// button.
        /// </summary>
        public bool CanSaveChanges
        {
            get => canSaveChanges;
            set
            {
                if (value == canSaveChanges) return;
                canSaveChanges = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set only through SelectedTabItem and the constructor.
        /// </summary>
        public bool IsTestListVisible
        {
            get => isTestListVisible;
            set
            {
                if (value == isTestListVisible) return;
                isTestListVisible = value;
                OnPropertyChanged();
            }
        }

        #region ValidatedMergeData

        /// <summary>
        /// The equality check compares the raw incoming text with the stored value after
        /// TrimStartIfNotNull. A repeated value that differs only in its leading whitespace
        /// therefore still passes the check, is stored and is validated again.
        /// </summary>
        public string ValidatedPatientId
        {
            get => validatedPatientId;
            set
            {
                if (value == validatedPatientId) return;
                validatedPatientId = value.TrimStartIfNotNull();
                OnPropertyChanged();
                // Starts the asynchronous uniqueness check; it returns before the result arrives,
                // so CanSaveChanges stays false until then.
                ValidatePatientId();
            }
        }

        /// <summary>
        /// There is no equality check, so every assignment, including the one made on each record
        /// load, goes through the service and is validated again.
        /// </summary>
        public DateTime? ValidatedBirthDate
        {
            get => validatedBirthDate;
            set
            {
                // The service receives the value and returns what is kept; the property stores
                // that return value, not the raw input.
                validatedBirthDate = PatientRecordService.SetEditingPatientBirthDate(value);
                OnPropertyChanged();
                ValidateDateValue(validatedBirthDate, PatientDetailFieldEnum.BirthDate, nameof(ValidatedBirthDate));
            }
        }

        public DateTime? ValidatedExpectedBirthDate
        {
            get => validatedExpectedBirthDate;
            set
            {
                validatedExpectedBirthDate = PatientRecordService.SetEditingPatientExpectedBirthDate(value);
                OnPropertyChanged();
                ValidateDateValue(validatedExpectedBirthDate, PatientDetailFieldEnum.ExpectedBirthDate, nameof(ValidatedExpectedBirthDate));
            }
        }

        public DateTime? ValidatedTimeOfBirth
        {
            get => validatedTimeOfBirth;
            set
            {
                validatedTimeOfBirth = PatientRecordService.SetEditingPatientTimeOfBirth(value);
                OnPropertyChanged();
                ValidateDateValue(validatedTimeOfBirth, PatientDetailFieldEnum.TimeOfBirth, nameof(ValidatedTimeOfBirth));
            }
        }

        public DateTime? ValidatedMothersBirthDate
        {
            get => validatedMothersBirthDate;
            set
            {
                validatedMothersBirthDate = PatientRecordService.SetEditingPatientMothersBirthDate(value);
                OnPropertyChanged();
                ValidateDateValue(validatedMothersBirthDate, PatientDetailFieldEnum.MothersBirthDate, nameof(ValidatedMothersBirthDate));
            }
        }

        /// <summary>
        /// Unlike most setters this one has an equality check, so assigning the current value
        /// neither writes to the record nor clears errors.
        /// </summary>
        public ReasonNotScreened ValidatedReasonNotScreened
        {
            get => validatedReasonNotScreened;
            set
            {
                if (value == validatedReasonNotScreened) return;
                validatedReasonNotScreened = value;
                OnPropertyChanged();
                // Written to the editing record at once. SaveChanges relies on this when
                // ValidateReasonNotScreened compares the editing value with the selected record.
                if (PatientRecordService.EditingPatientRecord != null)
                {
                    PatientRecordService.EditingPatientRecord.AdditionalInformation.ReasonNotScreened = value;
                }

                // With no reason chosen, screener and facility are not required, so their errors
                // are cleared (null message) rather than rechecked.
                if (value == ReasonNotScreened.NotSet)
                {
                    PostValidationError(nameof(ValidatedReasonNotScreenedScreener));
                    PostValidationError(nameof(ValidatedReasonNotScreenedFacility));
                }
            }
        }

        /// <summary>
        /// Plain holder; it is not validated on set, and only ValidateReasonNotScreened decides
        /// whether an empty screener is an error.
        /// </summary>
        public string ValidatedReasonNotScreenedScreener
        {
            get => validatedReasonNotScreenedScreener;
            set
            {
                if (value == validatedReasonNotScreenedScreener) return;
                validatedReasonNotScreenedScreener = value;
                OnPropertyChanged();
            }
        }

        public string ValidatedReasonNotScreenedFacility
        {
            get => validatedReasonNotScreenedFacility;
            set
            {
                if (value == validatedReasonNotScreenedFacility) return;
                validatedReasonNotScreenedFacility = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This is the pattern for the free-text fields. The value goes through TrimStartIfNotNull,
        /// change is raised, and ValidateStringValue posts or clears the mandatory error.
        /// TrimIfNotNull is applied again only when SaveChanges copies the value.
        /// </summary>
        public string ValidatedLastName
        {
            get => validatedLastName;

            set
            {
                validatedLastName = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedLastName, nameof(ValidatedLastName));
            }
        }

        public string ValidatedFirstName
        {
            get => validatedFirstName;

            set
            {
                validatedFirstName = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedFirstName, nameof(ValidatedFirstName));
            }
        }

        /// <summary>
        /// ValidateGender returns true for any value and posts no error, so gender is never
        /// reported as missing.
        /// </summary>
        public Gender ValidatedGender
        {
            get => validatedGender;

            set
            {
                validatedGender = value;
                OnPropertyChanged();
                ValidateGender();
            }
        }

        /// <summary>
        /// Null means no answer; ValidateBoolValue reports null as missing only when the field is
        /// mandatory, and false counts as an answer.
        /// </summary>
        public bool? ValidatedHasScreeningConsent
        {
            get => validatedHasScreeningConsent;

            set
            {
                validatedHasScreeningConsent = value;
                OnPropertyChanged();
                ValidateBoolValue(validatedHasScreeningConsent, nameof(ValidatedHasScreeningConsent));
            }
        }

        public bool? ValidatedHasTrackingConsent
        {
            get => validatedHasTrackingConsent;

            set
            {
                validatedHasTrackingConsent = value;
                OnPropertyChanged();
                ValidateBoolValue(validatedHasTrackingConsent, nameof(ValidatedHasTrackingConsent));
            }
        }

        public string ValidatedTrackingId
        {
            get => validatedTrackingId;

            set
            {
                validatedTrackingId = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedTrackingId, nameof(ValidatedTrackingId));
            }
        }

        /// <summary>
        /// BirthOrder.NotSet counts as empty for the mandatory check.
        /// </summary>
        public BirthOrder ValidatedBirthOrder
        {
            get => validatedBirthOrder;

            set
            {
                validatedBirthOrder = value;
                OnPropertyChanged();
                ValidateBirthOrder();
            }
        }

        /// <summary>
        /// See ValidateBirthWeight: 0.4 truncates to 0 and is treated as missing, while 1.0 and
        /// above pass.
        /// </summary>
        public double ValidatedBirthWeightInGrams
        {
            get => validatedBirthWeightInGrams;

            set
            {
                validatedBirthWeightInGrams = value;
                OnPropertyChanged();
                ValidateBirthWeight();
            }
        }

        public string ValidatedGestationalAge
        {
            get => validatedGestationalAge;

            set
            {
                validatedGestationalAge = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedGestationalAge, nameof(ValidatedGestationalAge));
            }
        }

        /// <summary>
        /// Values chosen from a code list are stored as given, without trimming, and are copied
        /// unchanged on save.
        /// </summary>
        public string ValidatedRace
        {
            get => validatedRace;

            set
            {
                validatedRace = value;
                OnPropertyChanged();
                ValidateStringValue(validatedRace, nameof(ValidatedRace));
            }
        }

        public string ValidatedEthnicity
        {
            get => validatedEthnicity;

            set
            {
                validatedEthnicity = value;
                OnPropertyChanged();
                ValidateStringValue(validatedEthnicity, nameof(ValidatedEthnicity));
            }
        }

        public string ValidatedBirthFacility
        {
            get => validatedBirthFacility;

            set
            {
                validatedBirthFacility = value;
                OnPropertyChanged();
                ValidateStringValue(validatedBirthFacility, nameof(ValidatedBirthFacility));
            }
        }

        public string ValidatedNurseryType
        {
            get => validatedNurseryType;

            set
            {
                validatedNurseryType = value;
                OnPropertyChanged();
                ValidateStringValue(validatedNurseryType, nameof(ValidatedNurseryType));
            }
        }

        public string ValidatedInsurance
        {
            get => validatedInsurance;

            set
            {
                validatedInsurance = value;
                OnPropertyChanged();
                ValidateStringValue(validatedInsurance, nameof(ValidatedInsurance));
            }
        }

        public string ValidatedPrimaryCareProvider
        {
            get => validatedPrimaryCareProvider;

            set
            {
                validatedPrimaryCareProvider = value;
                OnPropertyChanged();
                ValidateStringValue(validatedPrimaryCareProvider, nameof(ValidatedPrimaryCareProvider));
            }
        }

        public string ValidatedRegionalUniqueId
        {
            get => validatedRegionalUniqueId;

            set
            {
                validatedRegionalUniqueId = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedRegionalUniqueId, nameof(ValidatedRegionalUniqueId));
            }
        }

        public string ValidatedTrackingVariable1
        {
            get => validatedTrackingVariable1;

            set
            {
                validatedTrackingVariable1 = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedTrackingVariable1, nameof(ValidatedTrackingVariable1));
            }
        }

        public string ValidatedMothersId
        {
            get => validatedMothersId;

            set
            {
                validatedMothersId = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedMothersId, nameof(ValidatedMothersId));
            }
        }

        public string ValidatedMothersLastName
        {
            get => validatedMothersLastName;

            set
            {
                validatedMothersLastName = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedMothersLastName, nameof(ValidatedMothersLastName));
            }
        }

        public string ValidatedMothersFirstName
        {
            get => validatedMothersFirstName;

            set
            {
                validatedMothersFirstName = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedMothersFirstName, nameof(ValidatedMothersFirstName));
            }
        }

        public string ValidatedMothersMaidenName
        {
            get => validatedMothersMaidenName;

            set
            {
                validatedMothersMaidenName = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedMothersMaidenName, nameof(ValidatedMothersMaidenName));
            }
        }

        public string ValidatedAddressLine1
        {
            get => validatedAddressLine1;

            set
            {
                validatedAddressLine1 = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedAddressLine1, nameof(ValidatedAddressLine1));
            }
        }

        public string ValidatedAddressLine2
        {
            get => validatedAddressLine2;

            set
            {
                validatedAddressLine2 = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedAddressLine2, nameof(ValidatedAddressLine2));
            }
        }

        public string ValidatedCity
        {
            get => validatedCity;

            set
            {
                validatedCity = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedCity, nameof(ValidatedCity));
            }
        }

        public string ValidatedZipPostalCode
        {
            get => validatedZipPostalCode;

            set
            {
                validatedZipPostalCode = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedZipPostalCode, nameof(ValidatedZipPostalCode));
            }
        }

        public string ValidatedStateProvinceRegion
        {
            get => validatedStateProvinceRegion;

            set
            {
                validatedStateProvinceRegion = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedStateProvinceRegion, nameof(ValidatedStateProvinceRegion));
            }
        }

        /// <summary>
        /// Zero counts as no country for the mandatory check.
        /// </summary>
        public int ValidatedCountryId
        {
            get => validatedCountryId;

            set
            {
                validatedCountryId = value;
                OnPropertyChanged();
                ValidateCountryId();
            }
        }

        public string ValidatedPhoneNumber
        {
            get => validatedPhoneNumber;

            set
            {
                validatedPhoneNumber = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedPhoneNumber, nameof(ValidatedPhoneNumber));
            }
        }

        /// <summary>
        /// Mapped to PatientDetailFieldEnum.Email and, on save, to the record's top-level Email
        /// rather than AdditionalInformation.
        /// </summary>
        public string ValidatedMothersEmail
        {
            get => validatedMothersEmail;

            set
            {
                validatedMothersEmail = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedMothersEmail, nameof(ValidatedMothersEmail));
            }
        }

        public string ValidatedLanguage
        {
            get => validatedLanguage;

            set
            {
                validatedLanguage = value;
                OnPropertyChanged();
                ValidateStringValue(validatedLanguage, nameof(ValidatedLanguage));
            }
        }

        public string ValidatedMothersRace
        {
            get => validatedMothersRace;

            set
            {
                validatedMothersRace = value;
                OnPropertyChanged();
                ValidateStringValue(validatedMothersRace, nameof(ValidatedMothersRace));
            }
        }

        public string ValidatedEducationLevel
        {
            get => validatedEducationLevel;

            set
            {
                validatedEducationLevel = value;
                OnPropertyChanged();
                ValidateStringValue(validatedEducationLevel, nameof(ValidatedEducationLevel));
            }
        }

        public bool? ValidatedMothersWIC
        {
            get => validatedMothersWIC;

            set
            {
                validatedMothersWIC = value;
                OnPropertyChanged();
                ValidateBoolValue(validatedMothersWIC, nameof(ValidatedMothersWIC));
            }
        }

        public bool? ValidatedMothersADA
        {
            get => validatedMothersADA;

            set
            {
                validatedMothersADA = value;
                OnPropertyChanged();
                ValidateBoolValue(validatedMothersADA, nameof(ValidatedMothersADA));
            }
        }

        public string ValidatedMothersVisualOralLanguage
        {
            get => validatedMothersVisualOralLanguage;

            set
            {
                validatedMothersVisualOralLanguage = value;
                OnPropertyChanged();
                ValidateStringValue(validatedMothersVisualOralLanguage, nameof(ValidatedMothersVisualOralLanguage));
            }
        }

        public string ValidatedAlternateContactLastName
        {
            get => validatedAlternateContactLastName;

            set
            {
                validatedAlternateContactLastName = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedAlternateContactLastName, nameof(ValidatedAlternateContactLastName));
            }
        }

        public string ValidatedAlternateContactFirstName
        {
            get => validatedAlternateContactFirstName;

            set
            {
                validatedAlternateContactFirstName = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedAlternateContactFirstName, nameof(ValidatedAlternateContactFirstName));
            }
        }

        public string ValidatedAlternateContactAddressLine1
        {
            get => validatedAlternateContactAddressLine1;

            set
            {
                validatedAlternateContactAddressLine1 = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedAlternateContactAddressLine1, nameof(ValidatedAlternateContactAddressLine1));
            }
        }

        public string ValidatedAlternateContactAddressLine2
        {
            get => validatedAlternateContactAddressLine2;

            set
            {
                validatedAlternateContactAddressLine2 = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedAlternateContactAddressLine2, nameof(ValidatedAlternateContactAddressLine2));
            }
        }

        /// <summary>
        /// Stored as given here, unlike the other alternate-contact text fields, but SaveChanges
        /// still applies TrimIfNotNull when copying it.
        /// </summary>
        public string ValidatedAlternateContactCity
        {
            get => validatedAlternateContactCity;

            set
            {
                validatedAlternateContactCity = value;
                OnPropertyChanged();
                ValidateStringValue(validatedAlternateContactCity, nameof(ValidatedAlternateContactCity));
            }
        }

        public string ValidatedAlternateContactZipPostalCode
        {
            get => validatedAlternateContactZipPostalCode;

            set
            {
                validatedAlternateContactZipPostalCode = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedAlternateContactZipPostalCode, nameof(ValidatedAlternateContactZipPostalCode));
            }
        }

        public string ValidatedAlternateContactStateProvinceRegion
        {
            get => validatedAlternateContactStateProvinceRegion;

            set
            {
                validatedAlternateContactStateProvinceRegion = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedAlternateContactStateProvinceRegion, nameof(ValidatedAlternateContactStateProvinceRegion));
            }
        }

        public string ValidatedAlternateContactPhoneNumber
        {
            get => validatedAlternateContactPhoneNumber;

            set
            {
                validatedAlternateContactPhoneNumber = value.TrimStartIfNotNull();
                OnPropertyChanged();
                ValidateStringValue(validatedAlternateContactPhoneNumber, nameof(ValidatedAlternateContactPhoneNumber));
            }
        }

        public string ValidatedAlternateContactLanguage
        {
            get => validatedAlternateContactLanguage;

            set
            {
                validatedAlternateContactLanguage = value;
                OnPropertyChanged();
                ValidateStringValue(validatedAlternateContactLanguage, nameof(ValidatedAlternateContactLanguage));
            }
        }

        public string ValidatedAlternateContactRelationship
        {
            get => validatedAlternateContactRelationship;

            set
            {
                validatedAlternateContactRelationship = value;
                OnPropertyChanged();
                ValidateStringValue(validatedAlternateContactRelationship, nameof(ValidatedAlternateContactRelationship));
            }
        }

        #endregion

        /// <summary>
        /// Set only through SelectedTabItem and the constructor.
        /// </summary>
        public bool IsPatientInformationVisible
        {
            get => isPatientInformationVisible;
            set
            {
                if (value == isPatientInformationVisible) return;
                isPatientInformationVisible = value;
                OnPropertyChanged();
            }
        }

        public bool IsContactInformationVisible
        {
            get => isContactInformationVisible;
            set
            {
                if (value == isContactInformationVisible) return;
                isContactInformationVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Exactly one of the three visibility flags is true when the value is TestResults,
        /// PatientDetails or ContactInformation; any other value, such as None, leaves all three
        /// false.
        /// </summary>
        public SelectedPatientTabItem SelectedTabItem
        {
            get => selectedTabItem;
            set
            {
                if (value == selectedTabItem) return;
                selectedTabItem = value;
                OnPropertyChanged();
                IsTestListVisible = SelectedTabItem == SelectedPatientTabItem.TestResults;
                IsPatientInformationVisible = SelectedTabItem == SelectedPatientTabItem.PatientDetails;
                IsContactInformationVisible = SelectedTabItem == SelectedPatientTabItem.ContactInformation;
            }
        }

        /// <summary>
        /// The expander shows if either the listed risk factors or the free "other" risk factor is
        /// enabled.
        /// </summary>
        public bool IsRiskFactorExpanderVisible => PatientDetailFieldListService.AreRiskFactorsVisible || PatientDetailFieldListService.IsOtherRiskFactorVisible;

        public bool AreMotherInformationVisible => PatientDetailFieldListService.AreMotherInformationVisible;

        public bool AreAlternateContactInformationVisible => PatientDetailFieldListService.AreAlternateContactInformationVisible;

        /// <summary>
        /// A new collection is built on each read. The view picks up changes when TabItems is
        /// raised from the field-list handler.
        /// </summary>
        public ObservableCollection<SelectedPatientTabItem> TabItems => GetTabs();

        /// <summary>
        /// True while any property holds an error, including errors posted for the
        /// reason-not-screened screener and facility.
        /// </summary>
        public bool HasErrors => errors.Count > 0;

        /// <summary>
        /// Used by the navigation base class to identify this view.
        /// </summary>
        protected override string ViewName => ViewNames.SelectedPatientView;

        /// <summary>
        /// Runs on every ID change. The old error is cleared and saving is turned off first. Saving
        /// comes back on only when the service reports ValidId, so any other outcome, including a
        /// status not listed below, leaves it off. Because this is async void, the setter returns
        /// before the check finishes; a check overtaken by a later ID change is dropped.
        /// </summary>
        private async void ValidatePatientId()
        {
            // The counter moves forward before any await. A check still running for an older ID
            // then sees a different number and is discarded.
            var check = ++patientIdCheck;
            PostValidationError(nameof(ValidatedPatientId));
            // Saving stays off for the whole check, including the early return for an empty ID.
            CanSaveChanges = false;

            // TrimIfNotNull turns whitespace-only input such as "   " into an empty string, so it
            // gets the mandatory error without a service call; null does too.
            if (string.IsNullOrEmpty(ValidatedPatientId.TrimIfNotNull()))
            {
                PostValidationError(nameof(ValidatedPatientId), Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
                return;
            }

            // The check runs off the UI thread, and the rest of the method resumes on the UI
            // thread through the WPF synchronization context. The service receives the ID trimmed
            // at both ends, while the property itself keeps any trailing whitespace. One check at a
            // time sets the ID, and none once a later one is asked for.
            var patientId = ValidatedPatientId.TrimIfNotNull();
            var status = await Task.Run(() =>
            {
                lock (patientIdCheckLock)
                {
                    // A check overtaken before it gets the lock returns Invalid without touching
                    // the service.
                    return check == patientIdCheck ? PatientRecordService.SetEditingPatientPatientId(patientId) : PatientIdUpdateStatus.Invalid;
                }
            });

            // Example: typing "A" then "AB" starts checks 1 and 2; when check 1 resumes the
            // counter is 2, so it leaves CanSaveChanges and the error untouched for check 2 to
            // decide.
            if (check != patientIdCheck)
            {
                return;
            }

            // Ok is the one status that turns saving back on. Duplicate and PatientIdTooLong each
            // post their own message. Invalid and any other status post nothing and leave saving
            // off.
            switch (status)
            {
                case PatientIdUpdateStatus.Ok:
                    CanSaveChanges = true;
                    break;
                case PatientIdUpdateStatus.Duplicate:
                    PostValidationError(nameof(ValidatedPatientId), Strings.Configuration_EditScreenerErrorMessage_EnterUniqueId);
                    break;
                case PatientIdUpdateStatus.PatientIdTooLong:
                    PostValidationError(nameof(ValidatedPatientId), Strings.DeviceCommunication_MergeError_PatientIdTooLong);
                    break;
            }
        }

        /// <summary>
        /// Called only from SaveChanges. It compares the edited reason-not-screened data with the
        /// selected (stored) record. It writes the resulting screener, facility, date and status
        /// flags onto the editing record. It returns false when a newly set reason lacks a screener
        /// or a facility.
        /// </summary>
        private bool ValidateReasonNotScreened()
        {
            // Both errors are cleared first, so a stale message does not survive a save that no
            // longer needs it.
            PostValidationError(nameof(ValidatedReasonNotScreenedScreener));
            PostValidationError(nameof(ValidatedReasonNotScreenedFacility));

            // The selected record holds the values as they were before editing; it is the baseline
            // for deciding whether anything changed.
            var initialReasonNotScreened = PatientRecordService.SelectedPatientRecord.AdditionalInformation.ReasonNotScreened;
            var initialScreener = PatientRecordService.SelectedPatientRecord.AdditionalInformation.ReasonNotScreenedScreener;
            var initialFacility = PatientRecordService.SelectedPatientRecord.AdditionalInformation.ReasonNotScreenedFacility;

            // Clearing the reason wipes every piece of not-screened data on the editing record and
            // resets all three not-screened test flags.
            if (ValidatedReasonNotScreened == ReasonNotScreened.NotSet)
            {
                PatientRecordService.EditingPatientRecord.AdditionalInformation.ReasonNotScreenedCreateDate = null;
                PatientRecordService.EditingPatientRecord.AdditionalInformation.ReasonNotScreenedScreener = null;
                PatientRecordService.EditingPatientRecord.AdditionalInformation.ReasonNotScreenedFacility = null;
                PatientRecordService.EditingPatientRecord.AdditionalInformation.ReasonNotScreenedHospitalStatus = HospitalStatus.Unknown;
                PatientRecordService.EditingPatientRecord.AdditionalInformation.ReasonNotScreenedScreeningStage = ScreeningStage.Unknown;
                PatientRecordService.EditingPatientRecord.AdditionalInformation.IsAbrNotScreened = false;
                PatientRecordService.EditingPatientRecord.AdditionalInformation.IsDpoaeNotScreened = false;
                PatientRecordService.EditingPatientRecord.AdditionalInformation.IsTeoaeNotScreened = false;
            }

            // The && pair binds tighter than ||. The method returns true when the reason, screener
            // and facility all equal the stored values, or when no reason is set. An unchanged
            // record is thus accepted even if its screener is empty.
            if (ValidatedReasonNotScreened == initialReasonNotScreened
                && Equals(ValidatedReasonNotScreenedScreener, initialScreener)
                && Equals(ValidatedReasonNotScreenedFacility, initialFacility)
                || ValidatedReasonNotScreened == ReasonNotScreened.NotSet)
            {
                return true;
            }

            var valid = true;
            // The two checks are not short-circuited, so both missing messages can show at the
            // same time.
            if (string.IsNullOrEmpty(ValidatedReasonNotScreenedScreener))
            {
                valid = false;
                PostValidationError(nameof(ValidatedReasonNotScreenedScreener),
                    Strings.EditPatient_ReasonNotScreened_MissingScreener);
            }

            if (string.IsNullOrEmpty(ValidatedReasonNotScreenedFacility))
            {
                valid = false;
                PostValidationError(nameof(ValidatedReasonNotScreenedFacility),
                    Strings.EditPatient_ReasonNotScreened_MissingFacility);
            }

            // On failure the editing record's reason is put back to the stored one, so a save at
            // this point keeps the old reason. SaveChanges sets it back to the edited value after
            // the save.
            if (!valid)
            {
                PatientRecordService.EditingPatientRecord.AdditionalInformation.ReasonNotScreened = PatientRecordService.SelectedPatientRecord.AdditionalInformation.ReasonNotScreened;
                return false;
            }
            
            // A new or changed reason is stamped with the current local time. It is marked
            // current, flags all three test types as not screened, and is marked not yet exported.
            PatientRecordService.EditingPatientRecord.AdditionalInformation.ReasonNotScreenedCreateDate = DateTime.Now.ToISO8601String();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.ReasonNotScreenedScreener = ValidatedReasonNotScreenedScreener;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.ReasonNotScreenedFacility = ValidatedReasonNotScreenedFacility;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.ReasonNotScreenedHospitalStatus = HospitalStatus.Current;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.ReasonNotScreenedScreeningStage = ScreeningStage.Unknown;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.IsAbrNotScreened = true;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.IsDpoaeNotScreened = true;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.IsTeoaeNotScreened = true;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.IsReasonNotScreenedExported = false;
            return true;
        }

        /// <summary>
        /// Always accepts; no gender value produces an error.
        /// </summary>
        private bool ValidateGender()
        {
            return true;
        }

        /// <summary>
        /// The mandatory error appears only when the value is NotSet and the field is configured as
        /// mandatory; otherwise the old error is cleared.
        /// </summary>
        private bool ValidateBirthOrder()
        {
            PostValidationError(nameof(ValidatedBirthOrder));

            if (ValidatedBirthOrder == BirthOrder.NotSet && PatientDetailFieldListService.IsMandatory(PatientDetailFieldEnum.BirthOrder))
            {
                PostValidationError(nameof(ValidatedBirthOrder), Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The cast truncates toward zero, so any weight between -1 and 1, such as 0.7, becomes 0
        /// and counts as missing when the field is mandatory.
        /// </summary>
        private bool ValidateBirthWeight()
        {
            PostValidationError(nameof(ValidatedBirthWeightInGrams));

            if ((int)ValidatedBirthWeightInGrams == 0 && PatientDetailFieldListService.IsMandatory(PatientDetailFieldEnum.BirthWeight))
            {
                PostValidationError(nameof(ValidatedBirthWeightInGrams), Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Zero means no country; any other id passes, whether or not it is in the country list.
        /// </summary>
        private bool ValidateCountryId()
        {
            PostValidationError(nameof(ValidatedCountryId));

            if (ValidatedCountryId == 0 && PatientDetailFieldListService.IsMandatory(PatientDetailFieldEnum.CountryId))
            {
                PostValidationError(nameof(ValidatedCountryId), Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Empty and null both count as missing. Whitespace that the setter did not remove, such as
        /// trailing spaces alone after a leading trim, leaves the text non-empty, so it passes.
        /// </summary>
        private bool ValidateStringValue(string stringValue, string propertyName)
        {
            PostValidationError(propertyName);
            // The property name picks the configured field; this is the lookup that needs an entry
            // in fieldProperties.
            var field = fieldProperties[propertyName];
            if (string.IsNullOrEmpty(stringValue) && PatientDetailFieldListService.IsMandatory(field))
            {
                PostValidationError(propertyName, Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only null fails, and only when the field is mandatory; a false answer is accepted.
        /// </summary>
        private bool ValidateBoolValue(bool? boolValue, string propertyName)
        {
            PostValidationError(propertyName);
            var field = fieldProperties[propertyName];
            if (boolValue == null && PatientDetailFieldListService.IsMandatory(field))
            {
                PostValidationError(propertyName, Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Takes the field directly because the date properties have no entry in fieldProperties.
        /// Only null fails; DateTime.MaxValue, used when no record is loaded, passes.
        /// </summary>
        private bool ValidateDateValue(DateTime? dateValue, PatientDetailFieldEnum field, string propertyName)
        {
            PostValidationError(propertyName);
            if (dateValue == null && PatientDetailFieldListService.IsMandatory(field))
            {
                PostValidationError(propertyName, Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
                return false;
            }
            return true;
        }

        /// <summary>
        /// With no message the call only clears; with a message it replaces any earlier one, so
        /// each property holds at most one error.
        /// </summary>
        private void PostValidationError(string propertyName, string message = null)
        {
            errors.TryRemove(propertyName, out var _);
            if (message != null)
            {
                errors.TryAdd(propertyName, message);
            }
            // Raised for each call so WPF calls GetErrors for that property and redraws its error
            // state.
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Builds the selected patient's report and then opens the print dialog.
        /// </summary>
        private void Print()
        {
            reportService.PrintReports(new[] { PatientRecordService.SelectedPatientRecord }, false, true);
            printDialogPresenter.ShowDialog();
        }

        /// <summary>
        /// Starts a measurement for the selected overview; the call is not awaited, so the command
        /// returns at once.
        /// </summary>
        private void StartMeasurement()
        {
            TortugaIntegrationService.StartMeasurementAsync(PatientRecordService.SelectedOverview, dialogPresenter);
        }

        /// <summary>
        /// Reloads the patient when the stored copy of the one on screen changes; updates to other
        /// patients are ignored.
        /// </summary>
        private async void HandlePatientUpdates(object sender, PatientUpdatedEventArgs args)
        {
            if (PatientRecordService.SelectedPatientRecord?.Id == args.Patient.Id)
            {
                await PatientRecordService.SelectPatientAsync(args.Patient.Id);
            }
        }

        /// <summary>
        /// Called by the observer when the editing record changes. A null record resets the
        /// identifying fields, and a non-null one loads every Validated property from it. Each
        /// assignment runs its setter, so validation errors and the ID check are recomputed for the
        /// whole form.
        /// </summary>
        private void EditingPatientChanged(PatientRecordService patientRecordService)
        {
            var editingPatientRecord = PatientRecordService.EditingPatientRecord;

            // Only the ID, dates and reason-not-screened values are reset here; the other
            // Validated properties keep their last values until another record is loaded.
            if (editingPatientRecord == null)
            {
                // An empty ID makes ValidatePatientId post the mandatory error and turn saving
                // off.
                ValidatedPatientId = string.Empty;
                // These dates are routed through the service setters like any edit, so the service
                // sees the MaxValue assignments too.
                ValidatedBirthDate = DateTime.MaxValue;
                ValidatedExpectedBirthDate = DateTime.MaxValue;
                ValidatedTimeOfBirth = null;
                ValidatedMothersBirthDate = DateTime.MaxValue;
                ValidatedReasonNotScreened = ReasonNotScreened.NotSet;
                ValidatedReasonNotScreenedScreener = string.Empty;
                ValidatedReasonNotScreenedFacility = string.Empty;
                return;
            }
            else
            {
                // Dates are assigned before the ID, so the service already holds them when the
                // asynchronous ID check starts.
                ValidatedBirthDate = PatientRecordService.EditingPatientRecord.BirthDate;
                ValidatedTimeOfBirth = PatientRecordService.EditingPatientRecord.TimeOfBirth.FromTimeToDateTime();
                ValidatedPatientId = editingPatientRecord.PatientId;
                ValidatedExpectedBirthDate = PatientRecordService.EditingPatientRecord.AdditionalInformation.ExpectedBirthDate;
                ValidatedMothersBirthDate = PatientRecordService.EditingPatientRecord.AdditionalInformation.MothersBirthDate;
                // The reason is assigned before its screener and facility. When it is NotSet, its
                // setter clears their errors; the two values are then loaded as stored.
                ValidatedReasonNotScreened = PatientRecordService.EditingPatientRecord.AdditionalInformation.ReasonNotScreened;
                ValidatedReasonNotScreenedScreener = PatientRecordService.EditingPatientRecord.AdditionalInformation.ReasonNotScreenedScreener;
                ValidatedReasonNotScreenedFacility = PatientRecordService.EditingPatientRecord.AdditionalInformation.ReasonNotScreenedFacility;
                ValidatedLastName = PatientRecordService.EditingPatientRecord.LastName;
                ValidatedFirstName = PatientRecordService.EditingPatientRecord.FirstName;
                ValidatedGender = PatientRecordService.EditingPatientRecord.Gender;
                ValidatedHasScreeningConsent = PatientRecordService.EditingPatientRecord.AdditionalInformation.HasScreeningConsent;
                ValidatedHasTrackingConsent = PatientRecordService.EditingPatientRecord.AdditionalInformation.HasTrackingConsent;
                ValidatedTrackingId = PatientRecordService.EditingPatientRecord.AdditionalInformation.TrackingId;
                ValidatedBirthOrder = PatientRecordService.EditingPatientRecord.AdditionalInformation.BirthOrder;
                ValidatedBirthWeightInGrams = PatientRecordService.EditingPatientRecord.AdditionalInformation.BirthWeightInGrams;
                ValidatedGestationalAge = PatientRecordService.EditingPatientRecord.AdditionalInformation.GestationalAge;
                ValidatedRace = PatientRecordService.EditingPatientRecord.AdditionalInformation.Race;
                ValidatedEthnicity = PatientRecordService.EditingPatientRecord.AdditionalInformation.Ethnicity;
                ValidatedBirthFacility = PatientRecordService.EditingPatientRecord.AdditionalInformation.BirthFacility;
                ValidatedNurseryType = PatientRecordService.EditingPatientRecord.AdditionalInformation.NurseryType;
                ValidatedInsurance = PatientRecordService.EditingPatientRecord.AdditionalInformation.Insurance;
                ValidatedPrimaryCareProvider = PatientRecordService.EditingPatientRecord.AdditionalInformation.PrimaryCareProvider;
                ValidatedRegionalUniqueId = PatientRecordService.EditingPatientRecord.AdditionalInformation.RegionalUniqueId;
                ValidatedTrackingVariable1 = PatientRecordService.EditingPatientRecord.AdditionalInformation.TrackingVariable1;
                ValidatedMothersId = PatientRecordService.EditingPatientRecord.AdditionalInformation.MothersId;
                ValidatedMothersLastName = PatientRecordService.EditingPatientRecord.AdditionalInformation.MothersLastName;
                ValidatedMothersFirstName = PatientRecordService.EditingPatientRecord.AdditionalInformation.MothersFirstName;
                ValidatedMothersMaidenName = PatientRecordService.EditingPatientRecord.AdditionalInformation.MothersMaidenName;
                ValidatedAddressLine1 = PatientRecordService.EditingPatientRecord.AdditionalInformation.AddressLine1;
                ValidatedAddressLine2 = PatientRecordService.EditingPatientRecord.AdditionalInformation.AddressLine2;
                ValidatedCity = PatientRecordService.EditingPatientRecord.AdditionalInformation.City;
                ValidatedZipPostalCode = PatientRecordService.EditingPatientRecord.AdditionalInformation.ZipPostalCode;
                ValidatedStateProvinceRegion = PatientRecordService.EditingPatientRecord.AdditionalInformation.StateProvinceRegion;
                ValidatedCountryId = PatientRecordService.EditingPatientRecord.AdditionalInformation.CountryId;
                ValidatedPhoneNumber = PatientRecordService.EditingPatientRecord.AdditionalInformation.PhoneNumber;
                ValidatedMothersEmail = PatientRecordService.EditingPatientRecord.Email;
                ValidatedLanguage = PatientRecordService.EditingPatientRecord.AdditionalInformation.Language;
                ValidatedMothersRace = PatientRecordService.EditingPatientRecord.AdditionalInformation.MothersRace;
                ValidatedEducationLevel = PatientRecordService.EditingPatientRecord.AdditionalInformation.EducationLevel;
                ValidatedMothersWIC = PatientRecordService.EditingPatientRecord.AdditionalInformation.MothersWIC;
                ValidatedMothersADA = PatientRecordService.EditingPatientRecord.AdditionalInformation.MothersADA;
                ValidatedMothersVisualOralLanguage = PatientRecordService.EditingPatientRecord.AdditionalInformation.MothersVisualOralLanguage;
                ValidatedAlternateContactLastName = PatientRecordService.EditingPatientRecord.AdditionalInformation.AlternateContactLastName;
                ValidatedAlternateContactFirstName = PatientRecordService.EditingPatientRecord.AdditionalInformation.AlternateContactFirstName;
                ValidatedAlternateContactAddressLine1 = PatientRecordService.EditingPatientRecord.AdditionalInformation.AlternateContactAddressLine1;
                ValidatedAlternateContactAddressLine2 = PatientRecordService.EditingPatientRecord.AdditionalInformation.AlternateContactAddressLine2;
                ValidatedAlternateContactCity = PatientRecordService.EditingPatientRecord.AdditionalInformation.AlternateContactCity;
                ValidatedAlternateContactZipPostalCode = PatientRecordService.EditingPatientRecord.AdditionalInformation.AlternateContactZipPostalCode;
                ValidatedAlternateContactStateProvinceRegion = PatientRecordService.EditingPatientRecord.AdditionalInformation.AlternateContactStateProvinceRegion;
                ValidatedAlternateContactPhoneNumber = PatientRecordService.EditingPatientRecord.AdditionalInformation.AlternateContactPhoneNumber;
                ValidatedAlternateContactLanguage = PatientRecordService.EditingPatientRecord.AdditionalInformation.AlternateContactLanguage;
                ValidatedAlternateContactRelationship = PatientRecordService.EditingPatientRecord.AdditionalInformation.AlternateContactRelationship;
            }

            // A record opened while no tab is chosen lands on the details tab.
            if (SelectedTabItem == SelectedPatientTabItem.None)
            {
                SelectedTabItem = SelectedPatientTabItem.PatientDetails;
            }

            // Focus is requested only in edit mode and when the edit-mode setting asks for missing
            // fields to be highlighted; isEditing is the value from the last IsEditingChanged
            // call.
            if (isEditing && EditModeService.Instance.HighlightMissingFieldValue)
            {
                RequestMissingFieldValueFocus();
            }
        }

        /// <summary>
        /// Test results and details always show; the contact tab is added when either the mother or
        /// the alternate contact section is enabled. With both off, the list has two items.
        /// </summary>
        private ObservableCollection<SelectedPatientTabItem> GetTabs()
        {
            var items = new ObservableCollection<SelectedPatientTabItem>
            {
                SelectedPatientTabItem.TestResults,
                SelectedPatientTabItem.PatientDetails
            };

            if (AreMotherInformationVisible || AreAlternateContactInformationVisible)
            {
                items.Add(SelectedPatientTabItem.ContactInformation);
            }

            return items;
        }

        /// <summary>
        /// Clear comes first so that leaving edit mode leaves no disabled tab.
        /// </summary>
        private void DisableTestResultsTab(bool disable)
        {
            DisabledTabItems.Clear();

            if (disable)
            {
                DisabledTabItems.Add(SelectedPatientTabItem.TestResults);
            }
        }

        /// <summary>
        /// Locks the test results tab during editing and refreshes Back, whose predicate reads
        /// isEditing.
        /// </summary>
        private void IsEditingChanged(PatientRecordService patientRecordService)
        {
            isEditing = patientRecordService.IsEditing;

            DisableTestResultsTab(isEditing);

            BackCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The Cancel label is passed before the delete label. Cancel, or closing without a choice,
        /// aborts; only the delete button deletes the selected patient.
        /// </summary>
        private async void DeletePatient()
        {
            var dialogResult = await dialogPresenter.ShowGenericDialog(Strings.Patients_DeleteWarning_Title, Strings.Patients_DeleteWarning_Message, Strings.Common_Cancel, Strings.Patients_DeleteWarning_DeleteButton);

            // Only the Cancelled result stops here; any other result continues to the delete.
            if (dialogResult == GenericDialogResult.Cancelled) return;

            // Deletes whichever patient the service has selected when the dialog closes.
            await PatientRecordService.DeleteSelectedPatientAsync();
        }

        /// <summary>
        /// Runs the reason-not-screened check first, then copies every edited field onto the
        /// editing record and rebuilds its risk factors. It then asks the service to save, passing
        /// the current error state. Missing mandatory fields do not stop the save; they lead to a
        /// focus request and a notification afterwards.
        /// </summary>
        private async void SaveChanges()
        {
            // Earlier notifications from this view are cleared before any early return, so a
            // blocked save also removes a stale message.
            notificationService.ClearNotifications(nameof(SelectedPatientViewModel));

            if (PatientRecordService.EditingPatientRecord == null) return;

            // False while an ID check is pending or failed, or while a previous save is still
            // running, so repeated clicks do nothing.
            if (!CanSaveChanges) return;

            // Must run before the copy below and before SaveChangesAsync, because it writes the
            // reason-not-screened data onto the editing record.
            var validReasonNotScreenedInformation = ValidateReasonNotScreened();

            // Free-text fields are copied through TrimIfNotNull, which drops the trailing
            // whitespace the setters kept; values picked from lists are copied as they are.
            PatientRecordService.EditingPatientRecord.LastName = ValidatedLastName.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.FirstName = ValidatedFirstName.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.Gender = ValidatedGender;
            PatientRecordService.EditingPatientRecord.Email = ValidatedMothersEmail.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.HasScreeningConsent = ValidatedHasScreeningConsent;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.HasTrackingConsent = ValidatedHasTrackingConsent;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.TrackingId = ValidatedTrackingId.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.BirthOrder = ValidatedBirthOrder;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.BirthWeightInGrams = ValidatedBirthWeightInGrams;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.GestationalAge = ValidatedGestationalAge.TrimIfNotNull();
            // Dates, the patient ID and the reason itself are not copied here, because their
            // setters already passed them to the service or the record.
            PatientRecordService.EditingPatientRecord.AdditionalInformation.Race = ValidatedRace;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.Ethnicity = ValidatedEthnicity;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.BirthFacility = ValidatedBirthFacility;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.NurseryType = ValidatedNurseryType;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.Insurance = ValidatedInsurance;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.PrimaryCareProvider = ValidatedPrimaryCareProvider;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.RegionalUniqueId = ValidatedRegionalUniqueId.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.TrackingVariable1 = ValidatedTrackingVariable1.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.MothersId = ValidatedMothersId.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.MothersLastName = ValidatedMothersLastName.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.MothersFirstName = ValidatedMothersFirstName.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.MothersMaidenName = ValidatedMothersMaidenName.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.AddressLine1 = ValidatedAddressLine1.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.AddressLine2 = ValidatedAddressLine2.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.City = ValidatedCity.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.ZipPostalCode = ValidatedZipPostalCode.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.StateProvinceRegion = ValidatedStateProvinceRegion.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.CountryId = ValidatedCountryId;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.PhoneNumber = ValidatedPhoneNumber.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.Language = ValidatedLanguage;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.MothersRace = ValidatedMothersRace;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.EducationLevel = ValidatedEducationLevel;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.MothersWIC = ValidatedMothersWIC;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.MothersADA = ValidatedMothersADA;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.MothersVisualOralLanguage = ValidatedMothersVisualOralLanguage;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.AlternateContactLastName = ValidatedAlternateContactLastName.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.AlternateContactFirstName = ValidatedAlternateContactFirstName.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.AlternateContactAddressLine1 = ValidatedAlternateContactAddressLine1.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.AlternateContactAddressLine2 = ValidatedAlternateContactAddressLine2.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.AlternateContactCity = ValidatedAlternateContactCity.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.AlternateContactZipPostalCode = ValidatedAlternateContactZipPostalCode.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.AlternateContactStateProvinceRegion = ValidatedAlternateContactStateProvinceRegion.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.AlternateContactPhoneNumber = ValidatedAlternateContactPhoneNumber.TrimIfNotNull();
            PatientRecordService.EditingPatientRecord.AdditionalInformation.AlternateContactLanguage = ValidatedAlternateContactLanguage;
            PatientRecordService.EditingPatientRecord.AdditionalInformation.AlternateContactRelationship = ValidatedAlternateContactRelationship;
            // The list is rebuilt from the view each save, so a factor cleared in the view does
            // not survive.
            PatientRecordService.EditingPatientRecord.AdditionalInformation.RiskFactors.Clear();

            foreach (var riskFactor in RiskFactorListViewModel.RiskFactors)
            {
                // Only answered factors are kept. One marked IsNotRisk is stored with IsRisk
                // false, and one with neither flag is left out.
                if (riskFactor.IsRisk || riskFactor.IsNotRisk)
                {
                    PatientRecordService.EditingPatientRecord.AdditionalInformation.RiskFactors.Add(new RiskFactor
                    {
                        Description = riskFactor.Description,
                        IsRisk = riskFactor.IsRisk,
                    });
                }
            }

            // Turned off for the duration of the save so the guard above blocks another save; it
            // is turned back on after the await even though the ID did not change.
            CanSaveChanges = false;
            await PatientRecordService.SaveChangesAsync(HasErrors);
            CanSaveChanges = true;

            // A clean form ends here; errors lead to a focus request and a notification.
            if (!HasErrors) return;
            RequestMissingFieldValueFocus();
            // The reason-not-screened message is chosen when that check failed; otherwise the
            // generic missing-information message is shown.
            notificationService.Notify(nameof(SelectedPatientViewModel), validReasonNotScreenedInformation? Strings.EditPatient_Notification_MandatoryInformationMissing : Strings.EditPatient_Notification_MandatoryInformationMissing_ReasonNotScreened);
            if (!validReasonNotScreenedInformation)
            {
                // Puts the edited reason back on the editing record after
                // ValidateReasonNotScreened reset it for the save, so the user's choice stays
                // while they fill in screener and facility.
                PatientRecordService.EditingPatientRecord.AdditionalInformation.ReasonNotScreened = ValidatedReasonNotScreened;
            }
        }

        /// <summary>
        /// Clearing the service's selected overview is how this view leaves the selected patient;
        /// Back is unavailable while editing.
        /// </summary>
        private void Back()
        {
            PatientRecordService.SelectedOverview = null;
        }

        /// <summary>
        /// The service drops the edit. The observers then deliver the new editing record and
        /// editing flag, which reload or reset the fields.
        /// </summary>
        private void Cancel()
        {
            PatientRecordService.CancelEdit();
        }

        /// <summary>
        /// The service starts the edit. EditingPatientChanged and IsEditingChanged then run through
        /// the observers, not from here.
        /// </summary>
        private void EditPatient()
        {
            PatientRecordService.EditSelectedPatient();
        }

        /// <summary>
        /// Raised with no details; the view decides which field is missing.
        /// </summary>
        private void RequestMissingFieldValueFocus()
        {
            MissingFieldValueFocusRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns a one-item list when the property has an error and null when it has none, which
        /// WPF treats as no errors.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            return errors.TryGetValue(propertyName, out var errorText) ? new List<string> { errorText } : null;
        }
    }
}
