/*
 * Drives a dialog that resolves one incoming patient record against a list of stored patients,
 * field by field, across twelve demographic fields. On navigation it loads the incoming patient's
 * values and the list of auto-merged entries. Next and Prev then page through that list, and each
 * page reloads the stored patient's values and works out which fields are still in conflict and
 * which rows are shown. Merge is enabled only when the user may edit and create patients, and also
 * either has a valid new patient id in create-new mode or has no field left unresolved. Merge and
 * Skip each store a NavigationParameters value in Result and then call RequestClose, so the host
 * reads Result after the dialog closes.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Modules.Patients.ViewModels;
using Seldavex.Lordevan.Services.Accounts;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Services.Patients.Import;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;
using Prism.Commands;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.DeviceCommunication.ViewModels
{
    /// <summary>
    /// Data-error support is used only for TargetId: validation failures from the patient store are
    /// posted under that property name so the view can flag the id box.
    /// </summary>
    internal class MergePatientsViewModel : NavigationViewModelBase, IDialogAware, INotifyDataErrorInfo
    {
        private readonly IPatientDataStore patientStore;
        private readonly PatientFieldListService patientFieldListService;
        /// <summary>
        /// Id of the incoming patient, copied from the navigation parameters and shown read-only.
        /// </summary>
        private string _newId;
        /// <summary>
        /// Id the merge result is written to. It is stored trimmed and is sent as TargetPatientId
        /// in both merge modes.
        /// </summary>
        private string targetId;
        private string _existingId;
        private bool isTargetIdValid;
        /// <summary>
        /// One-based page number into MergedDataCollection, so page N reads index N - 1.
        /// </summary>
        private int currentIteration;
        /// <summary>
        /// Auto-merged entries from the navigation parameters. Each holds the stored patient
        /// overview and the pre-merged properties for one page.
        /// </summary>
        private List<MergedData> mergedDataCollection;
        private string patientOldId;
        private bool createNewIsChecked;
        /// <summary>
        /// At most one message per property name. An entry's presence is what makes HasErrors true.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> errors = new ConcurrentDictionary<string, string>();

        public MergePatientsViewModel(IPatientDataStore patientStore, IAccountVerifierService accountVerifierService, PatientFieldListService patientFieldListService)
        {
            // The service is kept both as a public property and in the MergeCommand lambda, which
            // captures the constructor argument directly.
            AccountVerifierService = accountVerifierService;
            this.patientStore = patientStore;
            this.patientFieldListService = patientFieldListService;
            
            // Each row pairs the incoming value (NewValue) with the stored value (ExistingValue)
            // and records which side wins in Source.
            LastNameMergeProperty = new MergePropertyViewModel<string>();
            FirstNameMergeProperty = new MergePropertyViewModel<string>();
            GenderMergeProperty = new MergePropertyViewModel<Gender>();
            BirthDateMergeProperty = new MergePropertyViewModel<DateTime>();
            TimeOfBirthMergeProperty = new MergePropertyViewModel<string>();
            PhysicianMergeProperty = new MergePropertyViewModel<string>();
            TrackingIdMergeProperty = new MergePropertyViewModel<string>();
            NurseryTypeMergeProperty = new MergePropertyViewModel<string>();
            InsuranceMergeProperty = new MergePropertyViewModel<string>();
            FirstNameOfMotherMergeProperty = new MergePropertyViewModel<string>();
            LastNameOfMotherMergeProperty = new MergePropertyViewModel<string>();
            BirthFacilityMergeProperty = new MergePropertyViewModel<string>();
            
            // CanResolve is re-run each time the command's executability is queried. Because it
            // calls ValidatePatientId, every such query also revalidates the target id and can
            // raise ErrorsChanged.
            MergeCommand = new DelegateCommand(Merge, () => accountVerifierService.CanEditPatients && accountVerifierService.CanCreatePatient && CanResolve());
            SkipCommand = new DelegateCommand(Skip);
            NextCommand = new DelegateCommand(Next);
            PrevCommand = new DelegateCommand(Prev);
            // Starts at page 1. The private setter is reached only here and in Next and Prev.
            CurrentIteration = 1;
            
            // A change on any row, such as the user picking a side, raises CanExecuteChanged so
            // the Merge button reflects whether every conflict has been resolved.
            LastNameMergeProperty.PropertyChanged += MergePropertyChanged;
            FirstNameMergeProperty.PropertyChanged += MergePropertyChanged;
            GenderMergeProperty.PropertyChanged += MergePropertyChanged;
            BirthDateMergeProperty.PropertyChanged += MergePropertyChanged;
            TimeOfBirthMergeProperty.PropertyChanged += MergePropertyChanged;
            PhysicianMergeProperty.PropertyChanged += MergePropertyChanged;
            TrackingIdMergeProperty.PropertyChanged += MergePropertyChanged;
            NurseryTypeMergeProperty.PropertyChanged += MergePropertyChanged;
            InsuranceMergeProperty.PropertyChanged += MergePropertyChanged;
            FirstNameOfMotherMergeProperty.PropertyChanged += MergePropertyChanged;
            LastNameOfMotherMergeProperty.PropertyChanged += MergePropertyChanged;
            BirthFacilityMergeProperty.PropertyChanged += MergePropertyChanged;
        }

        protected override string ViewName => ViewNames.MergePatientsView;
        public IAccountVerifierService AccountVerifierService { get; }
        public MergePropertyViewModel<string> LastNameMergeProperty { get; }
        public MergePropertyViewModel<string> FirstNameMergeProperty { get; }
        public MergePropertyViewModel<Gender> GenderMergeProperty { get; }
        public MergePropertyViewModel<DateTime> BirthDateMergeProperty { get; }
        public MergePropertyViewModel<string> TimeOfBirthMergeProperty { get; }
        public MergePropertyViewModel<string> PhysicianMergeProperty { get; }
        public MergePropertyViewModel<string> TrackingIdMergeProperty { get; }
        public MergePropertyViewModel<string> NurseryTypeMergeProperty { get; }
        public MergePropertyViewModel<string> InsuranceMergeProperty { get; }
        public MergePropertyViewModel<string> FirstNameOfMotherMergeProperty { get; }
        public MergePropertyViewModel<string> LastNameOfMotherMergeProperty { get; }
        public MergePropertyViewModel<string> BirthFacilityMergeProperty { get; }
        public DelegateCommand MergeCommand { get; }
        public DelegateCommand SkipCommand { get; }
        public DelegateCommand NextCommand { get; }
        public DelegateCommand PrevCommand { get; }
        /// <summary>
        /// Recomputed from the main window height on navigation and on each resize of that window.
        /// </summary>
        public double MaxMergeListHeight { get; private set; }
        /// <summary>
        /// The visibility flags have plain private setters with no notification; UpdateVisibilities
        /// raises the change events for all twelve after setting them.
        /// </summary>
        public bool IsLastNameVisible { get; private set; }
        public bool IsFirstNameVisible { get; private set; }
        public bool IsGenderVisible { get; private set; }
        public bool IsBirthDateVisible { get; private set; }
        public bool IsTimeOfBirthVisible { get; private set; }
        public bool IsPhysicianVisible { get; private set; }
        public bool IsTrackingIdVisible { get; private set; }
        public bool IsNurseryTypeVisible { get; private set; }
        public bool IsInsuranceVisible { get; private set; }
        public bool IsFirstNameOfMotherVisible { get; private set; }    
        public bool IsLastNameOfMotherVisible { get; private set; }
        public bool IsBirthFacilityVisible { get; private set; }
        public int CurrentIteration
        {
            get => currentIteration;
            private set
            {
                if (value == currentIteration) return;
                currentIteration = value;
                OnPropertyChanged(nameof(CurrentIteration));
            }
        }
        /// <summary>
        /// Both ShowTextForMultiple and IsMultiMerge are derived from the count, so the setter
        /// notifies those as well.
        /// </summary>
        public List<MergedData> MergedDataCollection
        {
            get => mergedDataCollection;
            set
            {
                if (value == mergedDataCollection) return;
                mergedDataCollection = value;
                OnPropertyChanged(nameof(MergedDataCollection));
                OnPropertyChanged(nameof(ShowTextForMultiple));
                OnPropertyChanged(nameof(IsMultiMerge));
            }
        }

        public bool IsTargetIdValid
        {
            get => isTargetIdValid;
            set
            {
                if (value == isTargetIdValid) return;
                isTargetIdValid = value;
                OnPropertyChanged(nameof(IsTargetIdValid));
            }
        }

        /// <summary>
        /// Toggling create-new mode revalidates the target id before notifying. That order lets the
        /// Merge button's re-evaluation see the updated IsTargetIdValid, and IsMultiMerge changes
        /// because it depends on this flag.
        /// </summary>
        public bool CreateNewIsChecked
        {
            get => createNewIsChecked;
            set
            {
                if (value == createNewIsChecked) return;
                createNewIsChecked = value;
                ValidatePatientId();
                OnPropertyChanged(nameof(CreateNewIsChecked));
                OnPropertyChanged(nameof(IsMultiMerge));
                MergeCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The guard compares the raw value with the stored trimmed one. For example, " A1 " while
        /// "A1" is stored passes the guard and stores "A1" again. Raising CanExecuteChanged is what
        /// triggers revalidation of the new id through CanResolve.
        /// </summary>
        public string TargetId
        {
            get => targetId;
            set
            {
                if (value == targetId) return;
                targetId = value?.Trim();
                OnPropertyChanged(nameof(TargetId));
                MergeCommand.RaiseCanExecuteChanged();
            }
        }

        public string ExistingId
        {
            get => _existingId;
            private set
            {
                if (value == _existingId) return;
                _existingId = value;
                OnPropertyChanged(nameof(ExistingId));
            }
        }

        /// <summary>
        /// Set from the incoming patient's own PatientId during navigation, the same source as
        /// NewId.
        /// </summary>
        public string PatientOldId
        {
            get => patientOldId;
            set
            {
                if (value == patientOldId) return;
                patientOldId = value;
                OnPropertyChanged(nameof(PatientOldId));
            }
        }

        public string NewId
        {
            get => _newId;
            private set
            {
                if (value == _newId) return;
                _newId = value;
                OnPropertyChanged(nameof(NewId));
            }
        }

        /// <summary>
        /// A null collection makes the lifted comparison false, so both flags are false before
        /// navigation. With three entries ShowTextForMultiple is true, and IsMultiMerge is true as
        /// well unless create-new mode is on.
        /// </summary>
        public bool ShowTextForMultiple => MergedDataCollection?.Count > 1;
        public bool IsMultiMerge => !CreateNewIsChecked && MergedDataCollection?.Count > 1;
        public NavigationParameters Result { get; private set; }
        public Action RequestClose { get; set; }
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        public bool HasErrors => errors.Count > 0;
        public IEnumerable GetErrors(string propertyName)
        {
            // Returns null, not an empty list, when the property has no error. A present error is
            // wrapped in a one-item list.
            return errors.TryGetValue(propertyName, out var error) ? new List<string> { error } : null;
        }

        private void MergePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            MergeCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// In create-new mode only the target id matters and the twelve sources are ignored.
        /// Otherwise every source must differ from Unknown; for example, a single Unknown on
        /// Insurance keeps Merge disabled.
        /// </summary>
        private bool CanResolve()
        {
            // Runs first so that IsTargetIdValid is current before it is read below.
            ValidatePatientId();
            var props = new[]
            {
                LastNameMergeProperty.Source,
                FirstNameMergeProperty.Source,
                GenderMergeProperty.Source,
                BirthDateMergeProperty.Source,
                TimeOfBirthMergeProperty.Source,
                PhysicianMergeProperty.Source,
                TrackingIdMergeProperty.Source,
                NurseryTypeMergeProperty.Source,
                InsuranceMergeProperty.Source,
                FirstNameOfMotherMergeProperty.Source,
                LastNameOfMotherMergeProperty.Source,
                BirthFacilityMergeProperty.Source,
            };

            return CreateNewIsChecked ? IsTargetIdValid : !props.Contains(MergeSource.Unknown);
        }

        private void Next()
        {
            // Upper bound is the entry count because pages are one-based. With 3 entries, Next
            // from page 3 does nothing.
            if (CurrentIteration >= MergedDataCollection.Count) return;
            CurrentIteration++;
            // Only the stored-patient side is reloaded; the NewValue side set in OnNavigatedTo
            // stays the same on every page, and TargetId is not changed here.
            UpdateMergeProperties();
            UpdateVisibilities();
        }

        private void Prev()
        {
            if (CurrentIteration <= 1) return;
            CurrentIteration--;
            UpdateMergeProperties();
            UpdateVisibilities();
        }

        /// <summary>
        /// The result carries only the Skip resolution and no merged data.
        /// </summary>
        private void Skip()
        {
            var skip = new NavigationParameters
            {
                {
                    MergeDialogResult.Key,
                    new MergeDialogResult
                    {
                        MergeConflictResolutionData = new MergeConflictResolutionData { Resolution = ConflictResolution.Skip }
                    }
                }
            };

            // Result must be set before RequestClose so the host can read it once the dialog
            // closes.
            Result = skip;
            RequestClose.Invoke();
        }

        /// <summary>
        /// The command predicate already covers permissions and resolution. The IsTargetIdValid
        /// check repeats the create-new part in case Merge is called while the id is invalid.
        /// </summary>
        private void Merge()
        {
            MergedProperties mergedProperties;
            if (CreateNewIsChecked)
            {
                if (!IsTargetIdValid) return;
                // Create-new mode takes every shown field from the incoming patient, whatever the
                // row selections say, and stores it under the user-entered TargetId.
                mergedProperties = new MergedProperties
                {
                    LastName = MergeSource.New,
                    FirstName = MergeSource.New,
                    Gender = MergeSource.New,
                    BirthDate = MergeSource.New,
                    TimeOfBirth = MergeSource.New,
                    Physician = MergeSource.New,
                    TrackingId = MergeSource.New,
                    NurseryType = MergeSource.New,
                    Insurance = MergeSource.New,
                    FirstNameOfMother = MergeSource.New,
                    LastNameOfMother = MergeSource.New,
                    BirthFacility = MergeSource.New,
                    TargetPatientId = TargetId
                };
            }
            else
            {
                // Otherwise each field uses the side recorded on its row, either set automatically
                // in UpdateMergeProperties or chosen by the user for an enabled row.
                mergedProperties = new MergedProperties
                {
                    LastName = LastNameMergeProperty.Source,
                    FirstName = FirstNameMergeProperty.Source,
                    Gender = GenderMergeProperty.Source,
                    BirthDate = BirthDateMergeProperty.Source,
                    TimeOfBirth = TimeOfBirthMergeProperty.Source,
                    Physician = PhysicianMergeProperty.Source,
                    TrackingId = TrackingIdMergeProperty.Source,
                    NurseryType = NurseryTypeMergeProperty.Source,
                    Insurance = InsuranceMergeProperty.Source,
                    FirstNameOfMother = FirstNameOfMotherMergeProperty.Source,
                    LastNameOfMother = LastNameOfMotherMergeProperty.Source,
                    BirthFacility = BirthFacilityMergeProperty.Source,
                    TargetPatientId = TargetId
                };
            }

            // Fields not shown in the dialog, such as consents, not-screened details, HTID, FID,
            // Zip and Phone, are copied unchanged from the auto-merged entry of the current page.
            // On page 2 that is index 1.
            var other = MergedDataCollection?[CurrentIteration - 1].MergedProperties;
            if (other != null)
            {
                mergedProperties.ScreeningConsent = other.ScreeningConsent;
                mergedProperties.TrackingConsent = other.TrackingConsent;
                mergedProperties.Ethnicity = other.Ethnicity;
                mergedProperties.ReasonNotScreened = other.ReasonNotScreened;
                mergedProperties.ReasonNotScreenedCreateDate = other.ReasonNotScreenedCreateDate;
                mergedProperties.ReasonNotScreenedScreener = other.ReasonNotScreenedScreener;
                mergedProperties.ReasonNotScreenedFacility = other.ReasonNotScreenedFacility;
                mergedProperties.ReasonNotScreenedHospitalStatus = other.ReasonNotScreenedHospitalStatus;
                mergedProperties.ReasonNotScreenedScreeningStage = other.ReasonNotScreenedScreeningStage;
                mergedProperties.IsAbrNotScreened = other.IsAbrNotScreened;
                mergedProperties.IsDpoaeNotScreened = other.IsDpoaeNotScreened;
                mergedProperties.IsTeoaeNotScreened = other.IsTeoaeNotScreened;
                mergedProperties.IsReasonNotScreenedExported = other.IsReasonNotScreenedExported;
                mergedProperties.HTID = other.HTID;
                mergedProperties.FID = other.FID;
                mergedProperties.Zip = other.Zip;
                mergedProperties.Phone = other.Phone;
            }

            var merge = new NavigationParameters
            {
                {
                    MergeDialogResult.Key,
                    new MergeDialogResult
                    {
                        MergeConflictResolutionData = new MergeConflictResolutionData
                        {
                            Resolution = ConflictResolution.Merge,
                            MergedData = new MergedData
                            {
                                MergedProperties = mergedProperties,
                                ExistingPatientOverview = CreateNewIsChecked ? null
                                    : MergedDataCollection?[CurrentIteration - 1].ExistingPatientOverview
                            }
                        }
                    }
                }
            };

            Result = merge;
            RequestClose.Invoke();
        }
        
        /// <summary>
        /// Outside create-new mode this returns early and leaves IsTargetIdValid and any posted
        /// error as they were.
        /// </summary>
        private void ValidatePatientId()
        {
            if (!CreateNewIsChecked)
            {
                return;
            }

            // Clears the previous state first, so a stale valid flag or message cannot survive.
            // Only the default branch sets the flag back to true.
            IsTargetIdValid = false;
            PostValidationError(nameof(TargetId));
            // The null first argument is passed with the entered id. Any status other than the
            // three listed here counts as valid.
            switch (patientStore.ValidateNewPatientId(null, TargetId))
            {
                case PatientIdUpdateStatus.Duplicate:
                    PostValidationError(nameof(TargetId), Strings.DeviceCommunication_MergeError_PatientIdIsNotUnique);
                    break;
                case PatientIdUpdateStatus.Invalid:
                    PostValidationError(nameof(TargetId), Strings.DeviceCommunication_MergeError_PatientIdInvalid);
                    break;
                case PatientIdUpdateStatus.PatientIdTooLong:
                    PostValidationError(nameof(TargetId), Strings.DeviceCommunication_MergeError_PatientIdTooLong);
                    break;
                default:
                    IsTargetIdValid = true;
                    break;
            }
        }

        /// <summary>
        /// Called without a message it only clears. ErrorsChanged is raised on every call,
        /// including pure clears, so the view drops an old message.
        /// </summary>
        private void PostValidationError(string propertyName, string message = null)
        {
            // Removing before adding keeps a single current message, because TryAdd would not
            // replace an existing entry.
            errors.TryRemove(propertyName, out _);
            if (message != null)
            {
                errors.TryAdd(propertyName, message);
            }

            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
        
        private void UpdateMergeProperties()
        {
            // CurrentIteration is one-based, so page 1 reads index 0. With no stored patient, the
            // existing side is reset to empty values, Gender.None and DateTime.MinValue, rather
            // than keeping the previous page's values.
            IPatientOverview patient = MergedDataCollection?[CurrentIteration - 1].ExistingPatientOverview;
            if (patient == null)
            {
                LastNameMergeProperty.ExistingValue = null;
                FirstNameMergeProperty.ExistingValue = null;
                GenderMergeProperty.ExistingValue = Gender.None;
                BirthDateMergeProperty.ExistingValue = DateTime.MinValue;
                TimeOfBirthMergeProperty.ExistingValue = null;
                PhysicianMergeProperty.ExistingValue = null;
                TrackingIdMergeProperty.ExistingValue = null;
                NurseryTypeMergeProperty.ExistingValue = null;
                InsuranceMergeProperty.ExistingValue = null;
                FirstNameOfMotherMergeProperty.ExistingValue = null;
                LastNameOfMotherMergeProperty.ExistingValue = null;
                BirthFacilityMergeProperty.ExistingValue = null;
            }
            else
            {
                LastNameMergeProperty.ExistingValue = patient.LastName;
                FirstNameMergeProperty.ExistingValue = patient.FirstName;
                GenderMergeProperty.ExistingValue = patient.Gender;
                BirthDateMergeProperty.ExistingValue = patient.BirthDate;
                TimeOfBirthMergeProperty.ExistingValue = patient.TimeOfBirth;
                PhysicianMergeProperty.ExistingValue = patient.AdditionalInformation.PrimaryCareProvider;
                TrackingIdMergeProperty.ExistingValue = patient.AdditionalInformation.TrackingId;
                NurseryTypeMergeProperty.ExistingValue = patient.AdditionalInformation.NurseryType;
                InsuranceMergeProperty.ExistingValue = patient.AdditionalInformation.Insurance;
                FirstNameOfMotherMergeProperty.ExistingValue = patient.AdditionalInformation.MothersFirstName;
                LastNameOfMotherMergeProperty.ExistingValue = patient.AdditionalInformation.MothersLastName;
                BirthFacilityMergeProperty.ExistingValue = patient.AdditionalInformation.BirthFacility;
            }
            // Each Source is recomputed from the incoming value and the stored value for this
            // page, and it replaces any choice the user made on the previous page.
            LastNameMergeProperty.Source = LastNameMergeProperty.NewValue.DetermineSource(LastNameMergeProperty.ExistingValue);
            FirstNameMergeProperty.Source = FirstNameMergeProperty.NewValue.DetermineSource(FirstNameMergeProperty.ExistingValue);
            GenderMergeProperty.Source = GenderMergeProperty.NewValue.DetermineSource(GenderMergeProperty.ExistingValue);
            BirthDateMergeProperty.Source = BirthDateMergeProperty.NewValue.DetermineSource(BirthDateMergeProperty.ExistingValue);
            TimeOfBirthMergeProperty.Source = TimeOfBirthMergeProperty.NewValue.DetermineSource(TimeOfBirthMergeProperty.ExistingValue);
            PhysicianMergeProperty.Source = PhysicianMergeProperty.NewValue.DetermineSource(PhysicianMergeProperty.ExistingValue);
            TrackingIdMergeProperty.Source = TrackingIdMergeProperty.NewValue.DetermineSource(TrackingIdMergeProperty.ExistingValue);
            NurseryTypeMergeProperty.Source = NurseryTypeMergeProperty.NewValue.DetermineSource(NurseryTypeMergeProperty.ExistingValue);
            InsuranceMergeProperty.Source = InsuranceMergeProperty.NewValue.DetermineSource(InsuranceMergeProperty.ExistingValue);
            FirstNameOfMotherMergeProperty.Source = FirstNameOfMotherMergeProperty.NewValue.DetermineSource(FirstNameOfMotherMergeProperty.ExistingValue);
            LastNameOfMotherMergeProperty.Source = LastNameOfMotherMergeProperty.NewValue.DetermineSource(LastNameOfMotherMergeProperty.ExistingValue);
            BirthFacilityMergeProperty.Source = BirthFacilityMergeProperty.NewValue.DetermineSource(BirthFacilityMergeProperty.ExistingValue);

            // Only rows whose source could not be decided automatically can be edited, and those
            // are exactly the rows CanResolve requires to be resolved.
            LastNameMergeProperty.IsEnabled = LastNameMergeProperty.Source == MergeSource.Unknown;
            FirstNameMergeProperty.IsEnabled = FirstNameMergeProperty.Source == MergeSource.Unknown;
            GenderMergeProperty.IsEnabled = GenderMergeProperty.Source == MergeSource.Unknown;
            BirthDateMergeProperty.IsEnabled = BirthDateMergeProperty.Source == MergeSource.Unknown;
            TimeOfBirthMergeProperty.IsEnabled = TimeOfBirthMergeProperty.Source == MergeSource.Unknown;
            PhysicianMergeProperty.IsEnabled = PhysicianMergeProperty.Source == MergeSource.Unknown;
            TrackingIdMergeProperty.IsEnabled = TrackingIdMergeProperty.Source == MergeSource.Unknown;
            NurseryTypeMergeProperty.IsEnabled = NurseryTypeMergeProperty.Source == MergeSource.Unknown;
            InsuranceMergeProperty.IsEnabled = InsuranceMergeProperty.Source == MergeSource.Unknown;
            FirstNameOfMotherMergeProperty.IsEnabled = FirstNameOfMotherMergeProperty.Source == MergeSource.Unknown;
            LastNameOfMotherMergeProperty.IsEnabled = LastNameOfMotherMergeProperty.Source == MergeSource.Unknown;
            BirthFacilityMergeProperty.IsEnabled = BirthFacilityMergeProperty.Source == MergeSource.Unknown;
        }
        
        /// <summary>
        /// Subscribes to main-window resizing for the list height; OnNavigatedFrom removes the same
        /// handler.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            Application.Current.MainWindow.SizeChanged += HandleMainWindowSizeChanges;
            AdjustMaxMergeListHeight();
            // Raised before the parameters are loaded, so the first evaluation sees empty rows. It
            // is evaluated again as the rows change below.
            MergeCommand.RaiseCanExecuteChanged();

            // A missing or wrongly typed parameter closes the dialog at once with a Skip result.
            var parameters = navigationContext.Parameters[MergeDialogParameters.Key] as MergeDialogParameters;
            if (parameters == null)
            {
                Skip();
                return;
            }

            // Must be set before TargetId and UpdateMergeProperties, which both index into the
            // collection with the current page.
            MergedDataCollection = parameters.AutoMergedDataCollection;
            var patient = parameters.NewPatientOverview;
            LastNameMergeProperty.NewValue = patient.LastName;
            FirstNameMergeProperty.NewValue = patient.FirstName;
            GenderMergeProperty.NewValue = patient.Gender;
            BirthDateMergeProperty.NewValue = patient.BirthDate;
            TimeOfBirthMergeProperty.NewValue = patient.TimeOfBirth;
            PhysicianMergeProperty.NewValue = patient.AdditionalInformation.PrimaryCareProvider;
            TrackingIdMergeProperty.NewValue = patient.AdditionalInformation.TrackingId;
            NurseryTypeMergeProperty.NewValue = patient.AdditionalInformation.NurseryType;
            InsuranceMergeProperty.NewValue = patient.AdditionalInformation.Insurance;
            FirstNameOfMotherMergeProperty.NewValue = patient.AdditionalInformation.MothersFirstName;
            LastNameOfMotherMergeProperty.NewValue = patient.AdditionalInformation.MothersLastName;
            BirthFacilityMergeProperty.NewValue = patient.AdditionalInformation.BirthFacility;
            NewId = parameters.NewPatientOverview.PatientId;
            // The initial target id comes from the current page's auto-merged properties; paging
            // later does not change it.
            TargetId = MergedDataCollection?[CurrentIteration - 1].MergedProperties.TargetPatientId;
            PatientOldId = patient.PatientId;
            // Must run before UpdateVisibilities, which reads the Source values computed here.
            UpdateMergeProperties();
            UpdateVisibilities();
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            base.OnNavigatedFrom(navigationContext);
            // Matching removal of the handler added in OnNavigatedTo, so the window's event stops
            // calling this instance after navigation away.
            Application.Current.MainWindow.SizeChanged -= HandleMainWindowSizeChanges;
        }

        /// <summary>
        /// Must run after UpdateMergeProperties on every page change, since visibility depends on
        /// the freshly computed sources.
        /// </summary>
        private void UpdateVisibilities()
        {
            IsLastNameVisible = DetermineVisibility(LastNameMergeProperty, PatientFieldEnum.LastName);
            IsFirstNameVisible = DetermineVisibility(FirstNameMergeProperty, PatientFieldEnum.FirstName);
            IsGenderVisible = DetermineVisibility(GenderMergeProperty, PatientFieldEnum.Sex);
            IsBirthDateVisible = DetermineVisibility(BirthDateMergeProperty, PatientFieldEnum.DateOfBirth);
            IsTimeOfBirthVisible = DetermineVisibility(TimeOfBirthMergeProperty, PatientFieldEnum.TimeOfBirth);
            IsPhysicianVisible = DetermineVisibility(PhysicianMergeProperty, PatientFieldEnum.PrimaryCareProvider);
            IsTrackingIdVisible = DetermineVisibility(TrackingIdMergeProperty, PatientFieldEnum.TrackingId);
            IsNurseryTypeVisible = DetermineVisibility(NurseryTypeMergeProperty, PatientFieldEnum.NurseryType);
            IsInsuranceVisible = DetermineVisibility(InsuranceMergeProperty, PatientFieldEnum.Insurance);
            IsFirstNameOfMotherVisible = DetermineVisibility(FirstNameOfMotherMergeProperty, PatientFieldEnum.MothersFirstName);
            IsLastNameOfMotherVisible = DetermineVisibility(LastNameOfMotherMergeProperty, PatientFieldEnum.MothersLastName);
            IsBirthFacilityVisible = DetermineVisibility(BirthFacilityMergeProperty, PatientFieldEnum.BirthFacility);

            OnPropertyChanged(nameof(IsLastNameVisible));
            OnPropertyChanged(nameof(IsFirstNameVisible));
            OnPropertyChanged(nameof(IsGenderVisible));
            OnPropertyChanged(nameof(IsBirthDateVisible));
            OnPropertyChanged(nameof(IsTimeOfBirthVisible));
            OnPropertyChanged(nameof(IsPhysicianVisible));
            OnPropertyChanged(nameof(IsTrackingIdVisible));
            OnPropertyChanged(nameof(IsNurseryTypeVisible));
            OnPropertyChanged(nameof(IsInsuranceVisible));
            OnPropertyChanged(nameof(IsFirstNameOfMotherVisible));
            OnPropertyChanged(nameof(IsLastNameOfMotherVisible));
            OnPropertyChanged(nameof(IsBirthFacilityVisible));
        }

        private bool DetermineVisibility<T>(MergePropertyViewModel<T> mergeProperty, PatientFieldEnum field)
        {
            // An unresolved row is always shown so the user can resolve it, even when the field
            // list service hides that field. Resolved rows follow the service's setting.
            return mergeProperty.Source == MergeSource.Unknown || patientFieldListService.IsVisible(field);
        }
        
        private void HandleMainWindowSizeChanges(object _, SizeChangedEventArgs __)
        {
            AdjustMaxMergeListHeight();
        }
        
        private void AdjustMaxMergeListHeight()
        {
            // Leaves 290 units for the rest of the dialog, so a main window with an ActualHeight
            // of 900 gives the list at most 610.
            MaxMergeListHeight = Application.Current.MainWindow.ActualHeight - 290;
            OnPropertyChanged(nameof(MaxMergeListHeight));
        }
    }
}
