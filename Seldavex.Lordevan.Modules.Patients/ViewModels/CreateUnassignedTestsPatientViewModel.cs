/*
 * Runs a dialog that collects a patient ID, a birth date and a pin flag, checks the ID against the
 * patient store, creates the record and closes with its id. Navigating to the view resets every
 * input through ClearInputFields, which also creates the blank PatientRecord that Create fills in,
 * so OnNavigatedTo must run before CreateAndSelectCommand is used. Validation messages are kept
 * per property name and exposed through INotifyDataErrorInfo.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Patients.ViewModels
{
	// Creation of patient data entry for patients given as unassigned test result sets from the non lordevan device
	internal class CreateUnassignedTestsPatientViewModel : NavigationViewModelBase, IDialogAware, INotifyDataErrorInfo
	{
		private readonly IPatientDataStore patientStore;

		private PatientRecord newPatient;

		private string validatedPatientId;

		private DateTime todaysDate;

		private DateTime validatedBirthDate;

		private bool isPinned;

        /// <summary>
        /// Holds at most one message per property name. PostValidationError is the only writer, and
        /// HasErrors and GetErrors read from it.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> errors = new ConcurrentDictionary<string, string>();

		public CreateUnassignedTestsPatientViewModel(IPatientDataStore patientStore)
		{
			this.patientStore = patientStore;
			CloseCommand = new DelegateCommand(delegate
			{
				RequestClose();
			});
			CreateAndSelectCommand = DelegateCommand.FromAsyncHandler(CreateAndSelect);
		}

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        protected override string ViewName => ViewNames.CreateUnassignedTestsPatientView;

		public DelegateCommand CloseCommand { get; }

		public DelegateCommand CreateAndSelectCommand { get; }

        // if tests for patient should be pinned when done
		public bool IsPinned
		{
			get
			{
				return isPinned;
			}
			set
			{
				if (value != isPinned)
				{
					isPinned = value;
					OnPropertyChanged("IsPinned");
				}
			}
		}

		public PatientRecord NewPatient
		{
			get
			{
				return newPatient;
			}
			private set
			{
				if (!object.Equals(value, newPatient))
				{
					newPatient = value;
					OnPropertyChanged("NewPatient");
				}
			}
		}

		public string ValidatedPatientId
		{
			get
			{
				return validatedPatientId;
			}
			set
			{
				if (!(value == validatedPatientId))
				{
					// The stored value is trimmed, but the check above compares the untrimmed
					// input, so " A1" after "A1" still counts as a change and is validated again.
					validatedPatientId = value.Trim();
					OnPropertyChanged("ValidatedPatientId");
					// The returned task is not awaited, so any error reaches the view later
					// through ErrorsChanged.
					ValidatePatientId();
				}
			}
		}

		public DateTime ValidatedBirthDate
		{
			get
			{
				return validatedBirthDate;
			}
			set
			{
				if (!value.Equals(validatedBirthDate))
				{
					// A date whose day is after TodaysDate keeps the previous value, but
					// PropertyChanged still fires so the bound control shows the kept date.
					// Comparing .Date lets any time on today's date through.
					validatedBirthDate = ((value.Date > TodaysDate) ? validatedBirthDate : value);
					OnPropertyChanged("ValidatedBirthDate");
				}
			}
		}

		public DateTime TodaysDate
		{
			get
			{
				return todaysDate;
			}
			private set
			{
				if (!value.Equals(todaysDate))
				{
					todaysDate = value;
					OnPropertyChanged("TodaysDate");
				}
			}
		}

		public NavigationParameters Result { get; private set; }

		public Action RequestClose { get; set; }

		public bool HasErrors => errors.Count > 0;

		private async Task CreateAndSelect()
		{
			int? patientId = await Create();
			// On failed validation there is no Result and the dialog stays open with the error
			// shown.
			if (patientId.HasValue)
			{
				NavigationParameters navigationParameters = new NavigationParameters();
				navigationParameters.Add("PatientId", patientId);
				Result = navigationParameters;
				RequestClose();
			}
		}

		private async Task<int?> Create()
		{
			// Validates again here rather than relying on the setter's check, whose task was never
			// awaited.
			if (!(await ValidatePatientId()))
			{
				return null;
			}

			NewPatient.PatientId = ValidatedPatientId;
			NewPatient.BirthDate = ValidatedBirthDate;
            // Only ever sets the flag to true and never clears it.
            if (isPinned)
            {
                NewPatient.IsPinned = true;
            }

			patientStore.Create(NewPatient, false);
			// The id is captured before ClearInputFields replaces NewPatient with a blank record.
			int id = NewPatient.Id;
			ClearInputFields();
			return id;
		}

		private async Task<bool> ValidatePatientId()
		{
            // Clears the old message first so it is gone while the store check runs. A status not
            // listed below returns false with no message.
            PostValidationError("ValidatedPatientId");
            switch (await Task.Run(() => patientStore.ValidateNewPatientId(NewPatient, ValidatedPatientId)))
			{
			case Enumerations.PatientIdUpdateStatus.Ok:
				return true;
			case Enumerations.PatientIdUpdateStatus.Duplicate:
                    PostValidationError("ValidatedPatientId", Strings.Configuration_EditScreenerErrorMessage_EnterUniqueId);
				break;
			case Enumerations.PatientIdUpdateStatus.PatientIdTooLong:
                    PostValidationError("ValidatedPatientId", Strings.DeviceCommunication_MergeError_PatientIdTooLong);
				break;
			}
			return false;
		}

        private void PostValidationError(string propertyName, string message = null)
        {
            // Removing before adding keeps a single message per key. A null message only clears
            // it, and ErrorsChanged fires in both cases.
            errors.TryRemove(propertyName, out string _);
            if (message != null)
            {
                errors.TryAdd(propertyName, message);
            }

            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

		private void ClearInputFields()
		{
			NewPatient = new PatientRecord();
			// Writes the field directly, so clearing does not run the setter's validation on an
			// empty id.
			validatedPatientId = string.Empty;
			OnPropertyChanged("ValidatedPatientId");
			// TodaysDate is assigned first, so the birth date check compares against the new day.
			// The birth date then starts at today.
			ValidatedBirthDate = (TodaysDate = DateTime.Today);
			IsPinned = false;
            PostValidationError("ValidatedPatientId");
		}
		
        public IEnumerable GetErrors(string propertyName)
        {
            // Returns null, not an empty list, when the property has no error.
            return errors.TryGetValue(propertyName, out var error) ? new List<string> {error} : null;
        }

		public override void OnNavigatedTo(NavigationContext navigationContext)
		{
			base.OnNavigatedTo(navigationContext);
			ClearInputFields();
		}
	}
}
