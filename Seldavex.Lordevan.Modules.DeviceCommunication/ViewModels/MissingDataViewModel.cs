/*
 * Asks for a screener and facility that a patient record lacks before its test is saved. On
 * navigation it takes the patient from the parameters, loads both pick lists, selects the record's
 * stored values and validates them. The errors dictionary, keyed by property name, feeds
 * INotifyDataErrorInfo and keeps Resolve disabled while either selection is empty. Skip and
 * Resolve each put a MissingDataDialogResult into new navigation parameters, store them in Result
 * and call RequestClose, so the host reads Result after the close.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;

using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Modules.Patients.ViewModels;
using Seldavex.Lordevan.Services.Patients.Import;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;

using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.DeviceCommunication.ViewModels
{
    internal class MissingDataViewModel : NavigationViewModelBase, IDialogAware, INotifyDataErrorInfo
    {
        public MissingDataViewModel(ScreenerListViewModel screenerListViewModel,
            FacilityListViewModel facilityListViewModel)
        {
            ScreenerListViewModel = screenerListViewModel;
            FacilityListViewModel = facilityListViewModel;
            SkipCommand = new DelegateCommand(Skip);
            // CanExecute reads HasErrors. PostValidationError raises RaiseCanExecuteChanged on
            // every call, so the Resolve button follows the errors as they change.
            ResolveCommand = new DelegateCommand(Resolve, () => !HasErrors);
        }

        #region ViewModel properties

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// At most one message per property, because PostValidationError removes the old entry
        /// before it adds a new one. A property with no entry has no error.
        /// </summary>
        readonly ConcurrentDictionary<string, string> errors = new ConcurrentDictionary<string, string>();
        
        PatientRecord patient;
        Test test;

        public DelegateCommand ResolveCommand { get; }

        public DelegateCommand SkipCommand { get; }

        public ScreenerListViewModel ScreenerListViewModel { get; }

        public FacilityListViewModel FacilityListViewModel { get; }

        public PatientRecord Patient
        {
            get => patient;
            set
            {
                if (value == patient)
                {
                    return;
                }

                patient = value;
                OnPropertyChanged(nameof(Patient));
            }
        }

        string selectedScreener;

        public string SelectedScreener
        {
            get => selectedScreener;
            set
            {
                if (value == selectedScreener)
                {
                    return;
                }

                selectedScreener = value;
                OnPropertyChanged(nameof(SelectedScreener));
                ValidateSelectedScreener();
            }
        }

        string selectedFacility;

        public string SelectedFacility
        {
            get => selectedFacility;
            set
            {
                if (value == selectedFacility)
                {
                    return;
                }

                selectedFacility = value;
                OnPropertyChanged(nameof(SelectedFacility));
                ValidateSelectedFacility();
            }
        }

        #endregion

        protected override string ViewName => ViewNames.MissingDataView;
        public NavigationParameters Result { get; private set; }
        /// <summary>
        /// Called without a null check by Skip and Resolve, so the host must assign it before
        /// either one runs.
        /// </summary>
        public Action RequestClose { get; set; }

        public bool HasErrors => errors.Count > 0;

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // Missing or wrongly typed parameters close the dialog at once as a skip, rather than
            // showing it with no patient.
            if (!(navigationContext.Parameters[MissingDataDialogParameters.Key] is MissingDataDialogParameters parameters))
            {
                Skip();
                return;
            }

            Patient = parameters.Patient;
            // The lists are loaded before the selections are set, so the stored values are
            // assigned once the lists hold their items.
            ScreenerListViewModel.LoadScreeners(Patient.AdditionalInformation.ReasonNotScreenedScreener);
            FacilityListViewModel.LoadFacilities(Patient.AdditionalInformation.ReasonNotScreenedFacility);
            // Both selections are validated once set, so an empty screener or facility shows its
            // error and disables Resolve right away, also when the setter returned early because
            // the value equals the current field.
            SelectedScreener = Patient.AdditionalInformation.ReasonNotScreenedScreener;
            SelectedFacility = Patient.AdditionalInformation.ReasonNotScreenedFacility;
            ValidateSelectedScreener();
            ValidateSelectedFacility();
        }

        /// <summary>
        /// Returns null for a property with no error, and a one-item list otherwise. An empty name
        /// returns null because no entry uses it. A null name throws ArgumentNullException from the
        /// ConcurrentDictionary.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (!errors.TryGetValue(propertyName, out var message))
            {
                return null;
            }

            return new List<string>
            {
                message
            };
        }

        /// <summary>
        /// The result carries only SkipTest. Screener and Facility are left unset, so the caller
        /// gets no selection with a skip.
        /// </summary>
        void Skip()
        {
            var param = new NavigationParameters();
            param.Add(MissingDataDialogResult.Key, new MissingDataDialogResult
            {
                MissingDataResolutionData = new MissingDataResolutionData()
                {
                    Resolution = ConflictResolution.SkipTest,
                }
            });

            Result = param;
            RequestClose();
        }

        /// <summary>
        /// Reached through ResolveCommand, whose CanExecute keeps it unavailable while either
        /// selection is null or empty. The selected strings are passed on as they stand.
        /// </summary>
        void Resolve()
        {
            var param = new NavigationParameters();
            param.Add(MissingDataDialogResult.Key, new MissingDataDialogResult
            {
                MissingDataResolutionData = new MissingDataResolutionData()
                {
                    Resolution = ConflictResolution.SaveTest,
                    Screener = SelectedScreener,
                    Facility = SelectedFacility,
                }
            });

            Result = param;
            RequestClose();
        }

        /// <summary>
        /// Clears first, then adds an error if needed. For an empty screener this gives two
        /// notifications: the removal, then the mandatory-field message. After that HasErrors is
        /// true and Resolve is disabled.
        /// </summary>
        void ValidateSelectedScreener()
        {
            PostValidationError(nameof(SelectedScreener));

            if (string.IsNullOrEmpty(SelectedScreener))
            {
                PostValidationError(nameof(SelectedScreener),
                    Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
            }
        }

        void ValidateSelectedFacility()
        {
            PostValidationError(nameof(SelectedFacility));
            if (string.IsNullOrEmpty(SelectedFacility))
            {
                PostValidationError(nameof(SelectedFacility), Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
            }
        }

        /// <summary>
        /// A null message only clears the entry. Every call raises ErrorsChanged, notifies
        /// HasErrors and refreshes ResolveCommand, even when the entry did not change.
        /// </summary>
        void PostValidationError(string propertyName, string message = null)
        {
            errors.TryRemove(propertyName, out _);

            if (message != null)
            {
                errors.TryAdd(propertyName, message);
            }

            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            OnPropertyChanged(nameof(HasErrors));

            ResolveCommand.RaiseCanExecuteChanged();
        }
    }
}
