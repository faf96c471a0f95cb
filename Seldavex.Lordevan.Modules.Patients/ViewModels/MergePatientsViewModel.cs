/*
 * Dialog view model that settles merge conflicts for one imported patient against one or more
 * existing patients. OnNavigatedTo takes MergeDialogParameters, puts the new patient's values into
 * five MergePropertyViewModel instances, and then loads the existing patient for the current entry
 * through UpdateMergeProperties. CurrentIteration is 1-based and Next and Prev move it through
 * MergedDataCollection. Merge builds a MergedProperties, either all New under a validated TargetId
 * or taking the chosen Source for each shown field, and stores it in Result; Skip stores a Skip
 * resolution. Both then invoke RequestClose, so it must be set before either runs.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Services.Accounts;
using Seldavex.Lordevan.Services.Import;
using Seldavex.Lordevan.Services.Patients.Import;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;
using DRATELIO.Common.Tracking.Wpf;
using Prism.Commands;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Patients.ViewModels
{
    internal class MergePatientsViewModel : NavigationViewModelBase, IDialogAware, INotifyDataErrorInfo
    {
        private readonly IPatientDataStore patientStore;

        /// <summary>
        /// Validation messages keyed by property name, at most one per key; only TargetId is ever
        /// posted. HasErrors and GetErrors read from it.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> errors = new ConcurrentDictionary<string, string>();

        private string newId;

        private string targetId;

        private bool isTargetIdValid;

        /// <summary>
        /// 1-based position in MergedDataCollection; every index into the list subtracts one, so
        /// iteration 1 reads element 0.
        /// </summary>
        private int currentIteration;

        private List<MergedData> mergedDataCollection;

        private string patientOldId;

        private bool createNewIsChecked;

        public MergePatientsViewModel(
            IPatientDataStore patientStore,
            IAccountVerifierService accountVerifierService)
        {
            this.AccountVerifierService = accountVerifierService;
            this.patientStore = patientStore;

            this.LastNameMergeProperty = new MergePropertyViewModel<string>();
            this.FirstNameMergeProperty = new MergePropertyViewModel<string>();
            this.GenderMergeProperty = new MergePropertyViewModel<Gender>();
            this.BirthDateMergeProperty = new MergePropertyViewModel<DateTime>();
            this.TimeOfBirthMergeProperty = new MergePropertyViewModel<string>();
            // CanExecute needs both account permissions and CanResolve. CanResolve calls
            // ValidatePatientId, so each requery of this command checks TargetId against the
            // patient store again when CreateNewIsChecked is set.
            this.MergeCommand = new DelegateCommand(this.Merge, () => accountVerifierService.CanEditPatients && accountVerifierService.CanCreatePatient && this.CanResolve());
            this.SkipCommand = new DelegateCommand(this.Skip);
            this.NextCommand = new DelegateCommand(this.Next);
            this.PrevCommand = new DelegateCommand(this.Prev);
            // Starting at 1 makes the first OnNavigatedTo read element 0 of the collection.
            this.CurrentIteration = 1;

            // Any change on a merge property, such as a Source picked by the user, requeries
            // MergeCommand, because CanResolve needs every Source to be known.
            this.LastNameMergeProperty.PropertyChanged += this.MergePropertyChanged;
            this.FirstNameMergeProperty.PropertyChanged += this.MergePropertyChanged;
            this.GenderMergeProperty.PropertyChanged += this.MergePropertyChanged;
            this.BirthDateMergeProperty.PropertyChanged += this.MergePropertyChanged;
            this.TimeOfBirthMergeProperty.PropertyChanged += this.MergePropertyChanged;
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        protected override string ViewName => ViewNames.MergePatientsView;

        public Seldavex.Lordevan.Services.Accounts.IAccountVerifierService AccountVerifierService { get; }

        public MergePropertyViewModel<string> LastNameMergeProperty { get; }

        public MergePropertyViewModel<string> FirstNameMergeProperty { get; }

        public MergePropertyViewModel<Gender> GenderMergeProperty { get; }

        public MergePropertyViewModel<DateTime> BirthDateMergeProperty { get; }

        public MergePropertyViewModel<string> TimeOfBirthMergeProperty { get; }

        public DelegateCommand MergeCommand { get; }

        public DelegateCommand SkipCommand { get; }

        public DelegateCommand NextCommand { get; }

        public DelegateCommand PrevCommand { get; }

        public int CurrentIteration
        {
            get => this.currentIteration;
            private set
            {
                if (value == this.currentIteration)
                {
                    return;
                }

                this.SetProperty(ref this.currentIteration, value);
            }
        }

        public List<MergedData> MergedDataCollection
        {
            get => this.mergedDataCollection;
            set
            {
                // Reference comparison. A new list also raises ShowTextForMultiple and
                // IsMultiMerge, which are computed from its Count.
                if (value == this.mergedDataCollection)
                {
                    return;
                }

                this.SetProperty(ref this.mergedDataCollection, value);
                this.RaisePropertyChanged(nameof(this.ShowTextForMultiple));
                this.RaisePropertyChanged(nameof(this.IsMultiMerge));
            }
        }

        public bool IsTargetIdValid
        {
            get => this.isTargetIdValid;

            set
            {
                if (this.isTargetIdValid == value)
                {
                    return;
                }

                this.SetProperty(ref this.isTargetIdValid, value);
            }
        }

        public bool CreateNewIsChecked
        {
            get => this.createNewIsChecked;
            set
            {
                if (this.createNewIsChecked == value)
                {
                    return;
                }

                // Assigned directly so that ValidatePatientId sees the new value before any
                // notification goes out. When the box is cleared, ValidatePatientId returns at
                // once, so a TargetId message posted earlier stays in errors.
                this.createNewIsChecked = value;

                this.ValidatePatientId();

                this.RaisePropertyChanged(nameof(this.CreateNewIsChecked));
                this.RaisePropertyChanged(nameof(this.IsMultiMerge));
                this.MergeCommand.RaiseCanExecuteChanged();
            }
        }

        public string TargetId
        {
            get => this.targetId;
            set
            {
                if (value == this.targetId)
                {
                    return;
                }

                // The comparison above uses the raw input while the stored value is trimmed.
                // Entering "A1 " when "A1" is stored still passes the check, stores "A1" again and
                // raises the notification. Validation runs later, through the MergeCommand
                // requery.
                this.targetId = value?.Trim();
                this.RaisePropertyChanged(nameof(this.TargetId));
                this.MergeCommand.RaiseCanExecuteChanged();
            }
        }

        public string PatientOldId
        {
            get => this.patientOldId;
            set
            {
                if (this.patientOldId == value)
                {
                    return;
                }

                this.SetProperty(ref this.patientOldId, value);
            }
        }

        public string NewId
        {
            get => this.newId;
            private set
            {
                if (this.newId == value)
                {
                    return;
                }

                this.SetProperty(ref this.newId, value);
            }
        }

        /// <summary>
        /// A null collection gives a lifted null, and null &gt; 1 is false, so no text is shown.
        /// </summary>
        public bool ShowTextForMultiple => this.MergedDataCollection?.Count > 1;

        /// <summary>
        /// True only when an existing patient is being merged and there are several candidates. For
        /// example, with three entries and CreateNewIsChecked false, it is true; checking the box
        /// makes it false.
        /// </summary>
        public bool IsMultiMerge => !this.CreateNewIsChecked && this.MergedDataCollection?.Count > 1;

        public NavigationParameters Result { get; private set; }

        public Action RequestClose { get; set; }

        public bool HasErrors => this.errors.Count > 0;

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            Tracker.Instance.TrackScreenView(ViewNames.MergePatientsView);
            this.MergeCommand.RaiseCanExecuteChanged();
            // A missing parameter, or one of another type, ends the dialog at once with a Skip
            // result.
            if (!(navigationContext.Parameters[MergeDialogParameters.Key] is MergeDialogParameters parameters))
            {
                this.Skip();
                return;
            }

            this.MergedDataCollection = parameters.AutoMergedDataCollection;
            var newPatient = parameters.NewPatientOverview;
            this.LastNameMergeProperty.NewValue = newPatient.LastName;
            this.FirstNameMergeProperty.NewValue = newPatient.FirstName;
            this.GenderMergeProperty.NewValue = newPatient.Gender;
            this.BirthDateMergeProperty.NewValue = newPatient.BirthDate;
            this.TimeOfBirthMergeProperty.NewValue = newPatient.TimeOfBirth;
            // NewId and PatientOldId (set below) both take the new patient's PatientId.
            this.NewId = parameters.NewPatientOverview.PatientId;
            // The target id of the current entry. It is null when there is no collection; an empty
            // list throws, because index 0 does not exist.
            this.TargetId = this.MergedDataCollection?[this.CurrentIteration - 1].MergedProperties.TargetPatientId;
            
            this.PatientOldId = newPatient.PatientId;

            this.UpdateMergeProperties();
        }

        private bool CanResolve()
        {
            // CanResolve has a side effect: it refreshes IsTargetIdValid and the TargetId error
            // every time it is called.
            this.ValidatePatientId();
            if (this.CreateNewIsChecked && !this.IsTargetIdValid)
            {
                return false;
            }

            // Creating a new patient needs only a valid id. Merging needs every one of the five
            // shown fields to have a Source other than Unknown.
            return this.CreateNewIsChecked
                   || (this.LastNameMergeProperty.Source != MergeSource.Unknown && this.FirstNameMergeProperty.Source != MergeSource.Unknown
                                                                             && this.GenderMergeProperty.Source != MergeSource.Unknown && this.BirthDateMergeProperty.Source != MergeSource.Unknown
                                                                             && this.TimeOfBirthMergeProperty.Source != MergeSource.Unknown);
        }

        private void Merge()
        {
            MergedProperties mergedProperties;
            if (this.CreateNewIsChecked)
            {
                if (!this.IsTargetIdValid)
                {
                    return;
                }

                // Every field comes from the new patient, and the id typed by the user becomes its
                // patient id.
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
                                           TargetPatientId = this.TargetId
                                       };
            }
            else
            {
                // The five shown fields use their resolved Source. The fields that are not shown
                // keep the existing patient's data.
                mergedProperties = new MergedProperties
                {
                    LastName = this.LastNameMergeProperty.Source,
                    FirstName = this.FirstNameMergeProperty.Source,
                    Gender = this.GenderMergeProperty.Source,
                    BirthDate = this.BirthDateMergeProperty.Source,
                    TimeOfBirth = this.TimeOfBirthMergeProperty.Source,
                    Physician = MergeSource.Existing,
                    TrackingId = MergeSource.Existing,
                    NurseryType = MergeSource.Existing,
                    Insurance = MergeSource.Existing,
                    FirstNameOfMother = MergeSource.Existing,
                    LastNameOfMother = MergeSource.Existing,
                    BirthFacility = MergeSource.Existing,
                    TargetPatientId = this.TargetId
                };
            }

            // Fields outside the dialog are copied unchanged from the auto-merged entry of the
            // current iteration, so they follow whatever the import already decided.
            var mergedPropertiesNew = this.MergedDataCollection?[this.CurrentIteration - 1].MergedProperties;
            if (mergedPropertiesNew is not null)
            {
                mergedProperties.ScreeningConsent = mergedPropertiesNew.ScreeningConsent;
                mergedProperties.TrackingConsent = mergedPropertiesNew.TrackingConsent;
                mergedProperties.Ethnicity = mergedPropertiesNew.Ethnicity;
                mergedProperties.ReasonNotScreened = mergedPropertiesNew.ReasonNotScreened;
                mergedProperties.ReasonNotScreenedCreateDate = mergedPropertiesNew.ReasonNotScreenedCreateDate;
                mergedProperties.ReasonNotScreenedScreener = mergedPropertiesNew.ReasonNotScreenedScreener;
                mergedProperties.ReasonNotScreenedFacility = mergedPropertiesNew.ReasonNotScreenedFacility;
                mergedProperties.ReasonNotScreenedHospitalStatus = mergedPropertiesNew.ReasonNotScreenedHospitalStatus;
                mergedProperties.ReasonNotScreenedScreeningStage = mergedPropertiesNew.ReasonNotScreenedScreeningStage;
                mergedProperties.IsAbrNotScreened = mergedPropertiesNew.IsAbrNotScreened;
                mergedProperties.IsDpoaeNotScreened = mergedPropertiesNew.IsDpoaeNotScreened;
                mergedProperties.IsTeoaeNotScreened = mergedPropertiesNew.IsTeoaeNotScreened;
                mergedProperties.IsReasonNotScreenedExported = mergedPropertiesNew.IsReasonNotScreenedExported;
                mergedProperties.HTID = mergedPropertiesNew.HTID;
                mergedProperties.FID = mergedPropertiesNew.FID;
                mergedProperties.Zip = mergedPropertiesNew.Zip;
                mergedProperties.Phone = mergedPropertiesNew.Phone;
            }

            // When a new patient is created no existing overview is passed; otherwise the overview
            // of the current entry goes with the merge.
            var requestData = new MergeConflictResolutionData
                                  {
                                      Resolution = ConflictResolution.Merge,
                                      MergedData = new MergedData
                                                       {
                                                           MergedProperties = mergedProperties,
                                                           ExistingPatientOverview = this.CreateNewIsChecked ? null : this.MergedDataCollection?[this.CurrentIteration - 1].ExistingPatientOverview
                                                       }
                                  };
            // MergeConflictCallback in ImportPatientsViewModel reads this entry under
            // MergeDialogResult.Key and falls back to KeepBoth if it is absent.
            this.Result = new NavigationParameters { { MergeDialogResult.Key, new MergeDialogResult { MergeConflictResolutionData = requestData } } };
            this.RequestClose();
        }

        private void Skip()
        {
            // Skip returns a resolution with no MergedData; only Resolution is set.
            this.Result = new NavigationParameters
                              {
                                  {
                                      MergeDialogResult.Key, new MergeDialogResult
                                                                 {
                                                                     MergeConflictResolutionData = new MergeConflictResolutionData { Resolution = ConflictResolution.Skip }
                                                                 }
                                  }
                              };
            this.RequestClose();
        }

        private void UpdateMergeProperties()
        {
            // Null when the collection is null or the entry has no existing patient. Placeholder
            // values then stand in, so the sources below are computed against empty values.
            var existingPatient = this.MergedDataCollection?[this.CurrentIteration - 1].ExistingPatientOverview;
            if (existingPatient == null)
            {
                this.LastNameMergeProperty.ExistingValue = null;
                this.FirstNameMergeProperty.ExistingValue = null;
                this.GenderMergeProperty.ExistingValue = Gender.None;
                this.BirthDateMergeProperty.ExistingValue = DateTime.MinValue;
                this.TimeOfBirthMergeProperty.ExistingValue = null;
            }
            else
            {
                this.LastNameMergeProperty.ExistingValue = existingPatient.LastName;
                this.FirstNameMergeProperty.ExistingValue = existingPatient.FirstName;
                this.GenderMergeProperty.ExistingValue = existingPatient.Gender;
                this.BirthDateMergeProperty.ExistingValue = existingPatient.BirthDate;
                this.TimeOfBirthMergeProperty.ExistingValue = existingPatient.TimeOfBirth;
            }

            // Sources are worked out again after every change of entry, so a choice made for one
            // candidate does not carry over to the next.
            this.LastNameMergeProperty.Source = this.LastNameMergeProperty.NewValue.DetermineSource(this.LastNameMergeProperty.ExistingValue);
            this.FirstNameMergeProperty.Source = this.FirstNameMergeProperty.NewValue.DetermineSource(this.FirstNameMergeProperty.ExistingValue);
            this.GenderMergeProperty.Source = this.GenderMergeProperty.NewValue.DetermineSource(this.GenderMergeProperty.ExistingValue);
            this.BirthDateMergeProperty.Source = this.BirthDateMergeProperty.NewValue.DetermineSource(this.BirthDateMergeProperty.ExistingValue);
            this.TimeOfBirthMergeProperty.Source = this.TimeOfBirthMergeProperty.NewValue.DetermineSource(this.TimeOfBirthMergeProperty.ExistingValue);

            // A field can be edited only while its Source is still Unknown, which is the state
            // CanResolve waits on.
            this.LastNameMergeProperty.IsEnabled = this.LastNameMergeProperty.Source == MergeSource.Unknown;
            this.FirstNameMergeProperty.IsEnabled = this.FirstNameMergeProperty.Source == MergeSource.Unknown;
            this.GenderMergeProperty.IsEnabled = this.GenderMergeProperty.Source == MergeSource.Unknown;
            this.BirthDateMergeProperty.IsEnabled = this.BirthDateMergeProperty.Source == MergeSource.Unknown;
            this.TimeOfBirthMergeProperty.IsEnabled = this.TimeOfBirthMergeProperty.Source == MergeSource.Unknown;
        }

        private void ValidatePatientId()
        {
            // When a merge is chosen, TargetId is not validated and the state left from earlier
            // runs stays as it is.
            if (!this.CreateNewIsChecked)
            {
                return;
            }

            // Marks the id invalid and clears the old message first. ErrorsChanged therefore fires
            // on every run, even when the id then proves valid.
            this.IsTargetIdValid = false;
            this.PostValidationError(nameof(this.TargetId));
            // Only these three statuses produce a message; any other status counts as valid and
            // sets IsTargetIdValid.
            var errorMessage = this.patientStore.ValidateNewPatientId(null, this.TargetId) switch
                               {
                                   PatientIdUpdateStatus.Duplicate => Strings.DeviceCommunication_MergeError_PatientIdIsNotUnique,
                                   PatientIdUpdateStatus.Invalid => Strings.DeviceCommunication_MergeError_PatientIdInvalid,
                                   PatientIdUpdateStatus.PatientIdTooLong => Strings.DeviceCommunication_MergeError_PatientIdTooLong,
                                   _ => null
                               };

            if (errorMessage != null)
            {
                this.PostValidationError(nameof(this.TargetId), errorMessage);
            }
            else
            {
                this.IsTargetIdValid = true;
            }
        }

        private void PostValidationError(string propertyName, string message = null)
        {
            // Remove, then add, so a key holds at most one message. Called without a message it
            // only clears, and it still raises ErrorsChanged so bindings refresh.
            this.errors.TryRemove(propertyName, out _);

            if (message != null)
            {
                this.errors.TryAdd(propertyName, message);
            }

            this.ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        private void Next()
        {
            // Stops at the last entry; with Count 3 and CurrentIteration 3 nothing happens.
            // MergedDataCollection must not be null here.
            if (this.CurrentIteration < this.MergedDataCollection.Count)
            {
                this.CurrentIteration++;
                // TargetId is reloaded from the new entry, which replaces any id the user typed
                // for the previous one.
                this.TargetId = this.MergedDataCollection[this.CurrentIteration - 1].MergedProperties.TargetPatientId;
                this.UpdateMergeProperties();
            }
        }

        private void Prev()
        {
            // Stops at the first entry, mirroring Next.
            if (this.CurrentIteration > 1)
            {
                this.CurrentIteration--;
                this.TargetId = this.MergedDataCollection[this.CurrentIteration - 1].MergedProperties.TargetPatientId;
                this.UpdateMergeProperties();
            }
        }

        private void MergePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.MergeCommand.RaiseCanExecuteChanged();
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // No message gives null rather than an empty sequence; otherwise a one-item list with
            // the stored message is returned.
            if (!this.errors.TryGetValue(propertyName, out var error))
            {
                return null;
            }

            return new List<string> { error };
        }
    }
}
