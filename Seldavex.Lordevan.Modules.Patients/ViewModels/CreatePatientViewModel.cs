/*
 * Backs a dialog that collects a new patient's details, validates them and stores them as a
 * patient record. After saving it resets the form, reopens the saved patient for editing, or
 * starts a measurement through the integration service. Each bound property trims leading
 * whitespace where it holds typed text and re-runs its own validator on every change. The
 * validators keep at most one message per property in a shared error dictionary, which is exposed
 * through INotifyDataErrorInfo. All three create commands go through Create, which validates every
 * field at once, copies the values into NewPatient, stores it and calls ClearInputFields.
 * NewPatient only exists after OnNavigatedTo has run ClearInputFields, so the view must be
 * navigated to before any create command runs.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.Atlas.Extensions;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Services.Device;
using Seldavex.Lordevan.Services.Integration;
using Seldavex.Lordevan.Services.Patients;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;
using Prism.Commands;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Patients.ViewModels
{
  /// <summary>
  /// HasErrors, GetErrors and ErrorsChanged all work from the errors dictionary, so
  /// PostValidationError is the one place where a field's error state changes and is announced to
  /// the bindings.
  /// </summary>
  internal class CreatePatientViewModel : NavigationViewModelBase, IDialogAware, INotifyDataErrorInfo
  {
    private readonly IPatientDataStore patientStore;
    private readonly IDialogPresenter dialogPresenter;
    private readonly PatientDetailFieldListService patientDetailFieldListService;
    /// <summary>
    /// Maps a property name to its single error message; a property with no entry counts as valid.
    /// PostValidationError always removes the old entry before adding a new one, so a second
    /// message replaces the first.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> errors = new ConcurrentDictionary<string, string>();

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

    public CodeTextBaseListViewModel<EthnicityDescription> EthnicityListViewModel { get; }

    public CodeTextBaseListViewModel<PhysicianDescription> PhysicianListViewModel { get; }
    
    public CodeTextBaseListViewModel<NurseryTypeDescription> NurseryTypeListViewModel { get; }
    
    public CodeTextBaseListViewModel<InsuranceDescription> InsuranceListViewModel { get; }
    
    public CodeTextBaseListViewModel<Facility> FacilitiyListViewModel { get; }
   
    /// <summary>
    /// Each validator asks this service whether a field is mandatory, so an empty optional field
    /// passes while the same empty value fails once the field is configured as mandatory.
    /// </summary>
    public PatientFieldListService PatientFieldListService { get; }

    /// <summary>
    /// Filled once in the constructor with the visible fields ordered by Field, and not rebuilt
    /// afterwards.
    /// </summary>
    public ObservableCollection<PatientField> PatientFields { get; }

    public TortugaIntegrationService TortugaIntegrationService { get; }

    private PatientRecord newPatient;
    private string validatedPatientId;
    private string validatedLastName;
    private string validatedFirstName;
    /// <summary>
    /// Upper bound for ValidatedBirthDate, refreshed by ClearInputFields each time the form is
    /// reset.
    /// </summary>
    private DateTime todaysDate;
    private DateTime? validatedBirthDate;
    private Gender validatedGender;
    private bool? validatedScreeningConsent;
    private bool? validatedTrackingConsent;
    private string validatedOtherRiskFactor;
    private string validatedEthnicity;
    private DateTime? validatedTimeOfBirth;
    private string validatedTrackingId;
    private string validatedPhysician;
    private string validatedNurseryType;
    private string validatedInsurance;
    private string validatedFirstNameOfMother;
    private string validatedLastNameOfMother;
    private string validatedBirthFacility;
    /// <summary>
    /// Copied to the record only when true; a false value leaves the new record's own default in
    /// place.
    /// </summary>
    private bool isPinned;
    /// <summary>
    /// True only while ValidatePatient is awaited inside Create, so a second click during the slow
    /// ID lookup returns null at once.
    /// </summary>
    private bool isCreating;

    public DelegateCommand CloseCommand { get; }
    public DelegateCommand CreateCommand { get; }

    public DelegateCommand CreateAndEditCommand { get; }

    public DelegateCommand CreateAndTestCommand { get; }

    /// <summary>
    /// Has no change notification in its setter; AdjustMaxHeight raises PropertyChanged itself
    /// after each update.
    /// </summary>
    public double MaxDialogHeight { get; private set; }

    public bool CanJustSave { get; }

    public bool IsPinned
    {
      get => isPinned;
      set
      {
        if (value == isPinned)
        {
          return;
        }

        isPinned = value;
        OnPropertyChanged();
      }
    }

    public PatientRecord NewPatient
    {
      get => newPatient;
      private set
      {
        if (Equals(value, newPatient))
        {
          return;
        }

        newPatient = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Leading whitespace is stripped before storing, while the equality check uses the raw value.
    /// Trailing whitespace stays until validation and saving trim the value fully. The asynchronous
    /// ID check is started without awaiting, so its error shows up once the store lookup returns.
    /// </summary>
    public string ValidatedPatientId
    {
      get => validatedPatientId;
      set
      {
        if (value == validatedPatientId)
        {
          return;
        }

        validatedPatientId = value.TrimStartIfNotNull();
        OnPropertyChanged();
        ValidatePatientId();
      }
    }

    public string ValidatedLastName
    {
      get => validatedLastName;
      set
      {
        if (value == validatedLastName)
        {
          return;
        }

        validatedLastName = value.TrimStartIfNotNull();
        OnPropertyChanged();
        ValidateLastName();
      }
    }

    public string ValidatedFirstName
    {
      get => validatedFirstName;
      set
      {
        if (value == validatedFirstName)
        {
          return;
        }

        validatedFirstName = value.TrimStartIfNotNull();
        OnPropertyChanged();
        ValidateFirstName();
      }
    }

    /// <summary>
    /// A date later than TodaysDate is refused by keeping the previous value, but PropertyChanged
    /// is still raised so a bound picker reads back and shows the kept value. With TodaysDate at
    /// midnight of the current day, any time on that day passes because only the date part is
    /// compared, while a value one day later is refused. No validator runs here; ValidateBirthDate
    /// runs only from ValidateMandatoryFields.
    /// </summary>
    public DateTime? ValidatedBirthDate
    {
      get => validatedBirthDate;
      set
      {
        if (Equals(value, validatedBirthDate))
        {
          return;
        }

        validatedBirthDate = value?.Date > TodaysDate
          ? validatedBirthDate
          : value;

        OnPropertyChanged();
      }
    }

    public DateTime TodaysDate
    {
      get => todaysDate;
      private set
      {
        if (value.Equals(todaysDate))
        {
          return;
        }

        todaysDate = value;
        OnPropertyChanged();
      }
    }

    public Gender ValidatedGender
    {
      get => validatedGender;
      set
      {
        if (value == validatedGender)
        {
          return;
        }

        validatedGender = value;
        OnPropertyChanged();
        ValidateGender();
      }
    }

    /// <summary>
    /// Null means the question has not been answered. ValidateScreeningConsent treats null as
    /// missing only when the field is mandatory.
    /// </summary>
    public bool? ValidatedScreeningConsent
    {
      get => validatedScreeningConsent;
      set
      {
        if (value == validatedScreeningConsent)
        {
          return;
        }

        validatedScreeningConsent = value;
        OnPropertyChanged();
        ValidateScreeningConsent();
      }
    }

    public bool? ValidatedTrackingConsent
    {
      get => validatedTrackingConsent;
      set
      {
        if (value == validatedTrackingConsent)
        {
          return;
        }

        validatedTrackingConsent = value;
        OnPropertyChanged();
        ValidateTrackingConsent();
      }
    }

    public string ValidatedOtherRiskFactor
    {
      get => validatedOtherRiskFactor;
      set
      {
        if (value == validatedOtherRiskFactor)
        {
          return;
        }

        validatedOtherRiskFactor = value.TrimStartIfNotNull();
        OnPropertyChanged();
        ValidateOtherRiskFactor();
      }
    }

    /// <summary>
    /// Stored as given, without trimming, so validation checks for an empty string only.
    /// </summary>
    public string ValidatedEthnicity
    {
      get => validatedEthnicity;
      set
      {
        if (value == validatedEthnicity)
        {
          return;
        }

        validatedEthnicity = value;
        OnPropertyChanged();
        ValidateEthnicity();
      }
    }

    public DateTime? ValidatedTimeOfBirth
    {
      get => validatedTimeOfBirth;
      set
      {
        if (value == validatedTimeOfBirth)
        {
          return;
        }

        validatedTimeOfBirth = value;
        OnPropertyChanged();
        ValidateTimeOfBirth();
      }
    }

    public string ValidatedTrackingId
    {
      get => validatedTrackingId;
      set
      {
        if (value == validatedTrackingId)
        {
          return;
        }

        validatedTrackingId = value.TrimStartIfNotNull();
        OnPropertyChanged();
        ValidateTrackingId();
      }
    }

    public string ValidatedPhysician
    {
      get => validatedPhysician;
      set
      {
        if (value == validatedPhysician)
        {
          return;
        }

        validatedPhysician = value;
        OnPropertyChanged();
        ValidatePhysician();
      }
    }

    public string ValidatedNurseryType
    {
      get => validatedNurseryType;
      set
      {
        if (value == validatedNurseryType)
        {
          return;
        }

        validatedNurseryType = value;
        OnPropertyChanged();
        ValidateNurseryType();
      }
    }

    public string ValidatedInsurance
    {
      get => validatedInsurance;
      set
      {
        if (value == validatedInsurance)
        {
          return;
        }

        validatedInsurance = value;
        OnPropertyChanged();
        ValidateInsurance();
      }
    }

    public string ValidatedFirstNameOfMother
    {
      get => validatedFirstNameOfMother;
      set
      {
        if (value == validatedFirstNameOfMother)
        {
          return;
        }

        validatedFirstNameOfMother = value.TrimStartIfNotNull();
        OnPropertyChanged();
        ValidateFirstNameOfMother();
      }
    }

    public string ValidatedLastNameOfMother
    {
      get => validatedLastNameOfMother;
      set
      {
        if (value == validatedLastNameOfMother)
        {
          return;
        }

        validatedLastNameOfMother = value.TrimStartIfNotNull();
        OnPropertyChanged();
        ValidateLastNameOfMother();
      }
    }

    public string ValidatedBirthFacility
    {
      get => validatedBirthFacility;
      set
      {
        if (value == validatedBirthFacility)
        {
          return;
        }

        validatedBirthFacility = value;
        OnPropertyChanged();
        ValidateBirthFacility();
      }
    }
    
    /// <summary>
    /// Set only by CreateAndEdit and CreateAndTest just before they close the dialog. CreateCommand
    /// leaves it untouched and keeps the dialog open for the next patient.
    /// </summary>
    public NavigationParameters Result { get; private set; }
    public Action RequestClose { get; set; }
    
    public bool HasErrors => errors.Count > 0;

    protected override string ViewName => ViewNames.CreatePatientView;

    public CreatePatientViewModel(IPatientDataStore patientStore,
                                  CodeTextBaseListViewModel<EthnicityDescription> ethnicityListViewModel,
                                  CodeTextBaseListViewModel<PhysicianDescription> physicianListViewModel,
                                  CodeTextBaseListViewModel<NurseryTypeDescription> nurseryListViewModel,
                                  CodeTextBaseListViewModel<InsuranceDescription> insuranceListViewModel,
                                  CodeTextBaseListViewModel<Facility> facilityListViewModel,
                                  PatientFieldListService patientFieldListService,
                                  PatientDetailFieldListService patientDetailFieldListService,
                                  TortugaIntegrationService tortugaIntegrationService,
                                  IDialogPresenter dialogPresenter)
    {
      this.patientStore = patientStore;
      this.patientDetailFieldListService = patientDetailFieldListService;
      this.dialogPresenter = dialogPresenter;

      EthnicityListViewModel = ethnicityListViewModel;
      // Set before LoadItems so the list is built with its empty entry. The same order is used for
      // every list below.
      EthnicityListViewModel.IncludeEmpty = true;
      EthnicityListViewModel.LoadItems();

      PhysicianListViewModel = physicianListViewModel;
      PhysicianListViewModel.IncludeEmpty = true;
      PhysicianListViewModel.LoadItems();
      
      NurseryTypeListViewModel = nurseryListViewModel;
      NurseryTypeListViewModel.IncludeEmpty = true;
      NurseryTypeListViewModel.LoadItems();
      
      InsuranceListViewModel = insuranceListViewModel;
      InsuranceListViewModel.IncludeEmpty = true;
      InsuranceListViewModel.LoadItems();
      
      FacilitiyListViewModel = facilityListViewModel;
      FacilitiyListViewModel.IncludeEmpty = true;
      FacilitiyListViewModel.LoadItems();

      PatientFieldListService = patientFieldListService;
      TortugaIntegrationService = tortugaIntegrationService;

      // Invokes RequestClose directly, so whoever hosts the dialog has to assign it before the
      // command is used.
      CloseCommand = new DelegateCommand(()=>RequestClose());
      CreateCommand = DelegateCommand.FromAsyncHandler(Create);
      CreateAndEditCommand = DelegateCommand.FromAsyncHandler(CreateAndEdit);
      // Enabled only while the integration service reports it is running; the handler at the end
      // of the constructor keeps this state current.
      CreateAndTestCommand = new DelegateCommand(CreateAndTest,
        () => TortugaIntegrationService.IsTortugaRunning);

      // Only visible fields are shown, ordered by the Field value, so the order is independent of
      // the order of the service's Items.
      PatientFields = new ObservableCollection<PatientField>(
        patientFieldListService.Items
          .Where(p => p.IsVisible)
          .OrderBy(p => p.Field));

      // True when the detail fields are not mandatory, so a plain save is allowed without going on
      // to edit those details.
      CanJustSave = patientDetailFieldListService.AreDetailFieldsMandatory() == false;

      // Any property change on the service re-queries CanExecute, not only a change of
      // IsTortugaRunning.
      TortugaIntegrationService.PropertyChanged += (_, __) => CreateAndTestCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// A null Id means validation failed or another create is still running. In that case the
    /// dialog stays open with its errors shown and Result is left unchanged.
    /// </summary>
    private async Task CreateAndEdit()
    {
      var patientId = await Create();
      if (patientId == null)
      {
        return;
      }

      // Asks the receiver to open the saved patient for editing, with fields that still lack
      // values highlighted.
      Result = new NavigationParameters
      {
        {"PatientId", patientId},
        {"HighlightMissingFieldValue", true},
        {"EditPatient", true}
      };
      RequestClose();
    }

    /// <summary>
    /// Follows the same path as CreateAndEdit, but both flags are false, and after closing it
    /// starts a measurement for the saved patient.
    /// </summary>
    private async void CreateAndTest()
    {
      var patientId = await Create();
      if (patientId == null)
      {
        return;
      }

      Result = new NavigationParameters
      {
        {"PatientId", patientId},
        {"HighlightMissingFieldValue", false},
        {"EditPatient", false}
      };

      // The dialog is closed first, then the measurement is started with the saved Id and the
      // dialog presenter so it can show its own dialogs.
      RequestClose?.Invoke();

      TortugaIntegrationService.StartMeasurementAsync(patientId.Value, dialogPresenter);
    }

    /// <summary>
    /// Returns the saved record's Id, or null when validation fails and nothing is stored. After
    /// saving, the form is reset for the next patient. A click while an earlier one still checks
    /// the ID is ignored, as that one saves and resets the form.
    /// </summary>
    private async Task<int?> Create()
    {
      if (isCreating)
      {
        return null;
      }

      bool isValid;
      // Set before the await and reset in the finally block, so an exception thrown during
      // validation cannot leave the guard set and block every later create.
      isCreating = true;
      try
      {
        isValid = await ValidatePatient();
      }
      finally
      {
        isCreating = false;
      }

      // Validation errors are already posted per field at this point, so returning null is enough
      // for the callers to stay on the form.
      if (isValid == false)
      {
        return null;
      }

      // Unlike the setters, which strip only leading whitespace, these values are trimmed on both
      // sides before they are stored in the record.
      NewPatient.PatientId = ValidatedPatientId.TrimIfNotNull();
      NewPatient.LastName = ValidatedLastName.TrimIfNotNull();
      NewPatient.FirstName = ValidatedFirstName.TrimIfNotNull();
      // Cannot be null here, because ValidateBirthDate fails on null and a failed validation
      // returned earlier.
      NewPatient.BirthDate = ValidatedBirthDate.Value;
      NewPatient.Gender = ValidatedGender;

      NewPatient.AdditionalInformation.HasScreeningConsent = ValidatedScreeningConsent;
      NewPatient.AdditionalInformation.HasTrackingConsent = ValidatedTrackingConsent;
      NewPatient.AdditionalInformation.OtherRiskFactor = ValidatedOtherRiskFactor.TrimIfNotNull();
      NewPatient.AdditionalInformation.Ethnicity = ValidatedEthnicity;
      NewPatient.TimeOfBirth = ValidatedTimeOfBirth.ToTime();
      NewPatient.AdditionalInformation.TrackingId = ValidatedTrackingId.TrimIfNotNull();
      NewPatient.AdditionalInformation.PrimaryCareProvider = ValidatedPhysician;
      NewPatient.AdditionalInformation.NurseryType = ValidatedNurseryType;
      NewPatient.AdditionalInformation.Insurance = ValidatedInsurance;
      NewPatient.AdditionalInformation.MothersFirstName = ValidatedFirstNameOfMother.TrimIfNotNull();
      NewPatient.AdditionalInformation.MothersLastName = ValidatedLastNameOfMother.TrimIfNotNull();
      NewPatient.AdditionalInformation.BirthFacility = ValidatedBirthFacility;
      if (isPinned == true)
      {
        NewPatient.IsPinned = true;
      }

      // The Id is read before ClearInputFields replaces NewPatient with a fresh record; read
      // afterwards, it would come from the new, unsaved record.
      patientStore.Create(NewPatient, false);
      var patientId = NewPatient.Id;
      ClearInputFields();

      return patientId;
    }

    private async Task<bool> ValidatePatient()
    {
      // The await binds to ValidatePatientId alone, so the ID check finishes first. The
      // non-short-circuit & then still runs ValidateMandatoryFields when the ID is invalid, so
      // every field shows its error after a single click.
      return await ValidatePatientId() &
             ValidateMandatoryFields();
    }

    private async Task<bool> ValidatePatientId()
    {
      // Clears any earlier message first, so a now-valid ID loses its old error even when no new
      // message is posted.
      PostValidationError(nameof(ValidatedPatientId));
      if (string.IsNullOrEmpty(ValidatedPatientId.TrimIfNotNull()))
      {
        PostValidationError(nameof(ValidatedPatientId), Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
        return false;
      }

      // Task.Run keeps the store lookup off the calling thread. The current NewPatient and the
      // fully trimmed ID are passed to the store.
      switch (await Task.Run(() => patientStore.ValidateNewPatientId(
        NewPatient,
        ValidatedPatientId.TrimIfNotNull())))
      {
        case PatientIdUpdateStatus.Ok:
          return true;
        case PatientIdUpdateStatus.Duplicate:
          PostValidationError(nameof(ValidatedPatientId), Strings.Configuration_EditScreenerErrorMessage_EnterUniqueId);
          break;
        case PatientIdUpdateStatus.PatientIdTooLong:
          PostValidationError(nameof(ValidatedPatientId), Strings.DeviceCommunication_MergeError_PatientIdTooLong);
          break;
      }

      // Reached after Duplicate or PatientIdTooLong, and also for any other status, which fails
      // without posting a message.
      return false;
    }

    private bool ValidateMandatoryFields()
    {
      // Each & evaluates both sides, so every validator runs and posts its own error or clears it,
      // rather than stopping at the first failing field.
      return ValidateLastName() &
             ValidateFirstName() &
             ValidateGender() &
             ValidateBirthDate() &
             ValidateScreeningConsent() &
             ValidateTrackingConsent() &
             ValidateOtherRiskFactor() &
             ValidateEthnicity() &
             ValidateTimeOfBirth() &
             ValidateTrackingId() &
             ValidatePhysician() &
             ValidateNurseryType() &
             ValidateInsurance() &
             ValidateFirstNameOfMother() &
             ValidateLastNameOfMother() &
             ValidateBirthFacility();
    }

    private bool ValidateLastName()
    {
      PostValidationError(nameof(ValidatedLastName));
      // A value of only spaces counts as empty because it is trimmed first. The field is invalid
      // only when it is both empty and configured as mandatory.
      var isInvalid = string.IsNullOrEmpty(ValidatedLastName.TrimIfNotNull()) &&
                      PatientFieldListService.IsMandatory(PatientFieldEnum.LastName);
      if (isInvalid)
      {
        PostValidationError(nameof(ValidatedLastName), Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
      }

      return isInvalid == false;
    }

    private bool ValidateFirstName()
    {
      PostValidationError(nameof(ValidatedFirstName));
      var isInvalid = string.IsNullOrEmpty(ValidatedFirstName.TrimIfNotNull()) &&
                      PatientFieldListService.IsMandatory(PatientFieldEnum.FirstName);
      if (isInvalid)
      {
        PostValidationError(nameof(ValidatedFirstName), Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
      }

      return isInvalid == false;
    }

    /// <summary>
    /// Never fails, so gender takes no part in the outcome. Its error entry is only cleared, by
    /// ClearInputFields.
    /// </summary>
    private bool ValidateGender()
    {
      return true;
    }

    private bool ValidateBirthDate()
    {
      PostValidationError(nameof(ValidatedBirthDate));
      // DateTime.MinValue stands for no date chosen. ClearInputFields sets it when the birth
      // date's default strategy is Empty, so a form left unchanged fails here.
      var isInvalid = ValidatedBirthDate == DateTime.MinValue ||
                      ValidatedBirthDate == null;
      if (isInvalid)
      {
        PostValidationError(nameof(ValidatedBirthDate), Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
      }

      return isInvalid == false;
    }

    private bool ValidateScreeningConsent()
    {
      PostValidationError(nameof(ValidatedScreeningConsent));
      var isInvalid = ValidatedScreeningConsent == null &&
                      PatientFieldListService.IsMandatory(PatientFieldEnum.HasScreeningConsent);
      if (isInvalid)
      {
        PostValidationError(nameof(ValidatedScreeningConsent), Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
      }

      return isInvalid == false;
    }

    private bool ValidateTrackingConsent()
    {
      PostValidationError(nameof(ValidatedTrackingConsent));
      var isInvalid = ValidatedTrackingConsent == null &&
                      PatientFieldListService.IsMandatory(PatientFieldEnum.HasTrackingConsent);
      if (isInvalid)
      {
        PostValidationError(nameof(ValidatedTrackingConsent), Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
      }

      return isInvalid == false;
    }

    private bool ValidateOtherRiskFactor()
    {
      PostValidationError(nameof(ValidatedOtherRiskFactor));
      var isInvalid = string.IsNullOrEmpty(ValidatedOtherRiskFactor.TrimIfNotNull()) &&
                      PatientFieldListService.IsMandatory(PatientFieldEnum.OtherRiskFactor);
      if (isInvalid)
      {
        PostValidationError(nameof(ValidatedOtherRiskFactor), Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
      }

      return isInvalid == false;
    }

    private bool ValidateEthnicity()
    {
      PostValidationError(nameof(ValidatedEthnicity));
      // Checked without trimming; the setter also stores the value unchanged.
      var isInvalid = string.IsNullOrEmpty(ValidatedEthnicity) &&
                      PatientFieldListService.IsMandatory(PatientFieldEnum.Ethnicity);
      if (isInvalid)
      {
        PostValidationError(nameof(ValidatedEthnicity), Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
      }

      return isInvalid == false;
    }

    private bool ValidateTimeOfBirth()
    {
      PostValidationError(nameof(ValidatedTimeOfBirth));
      var isInvalid = ValidatedTimeOfBirth == null &&
                      PatientFieldListService.IsMandatory(PatientFieldEnum.TimeOfBirth);
      if (isInvalid)
      {
        PostValidationError(nameof(ValidatedTimeOfBirth), Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
      }

      return isInvalid == false;
    }

    private bool ValidateTrackingId()
    {
      PostValidationError(nameof(ValidatedTrackingId));
      // Not trimmed here, but the setter has already removed leading whitespace, so an input of
      // only spaces is stored as empty and fails when the field is mandatory.
      var isInvalid = string.IsNullOrEmpty(ValidatedTrackingId) &&
                      PatientFieldListService.IsMandatory(PatientFieldEnum.TrackingId);
      if (isInvalid)
      {
        PostValidationError(nameof(ValidatedTrackingId), Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
      }

      return isInvalid == false;
    }

    private bool ValidatePhysician()
    {
      return Validate(nameof(ValidatedPhysician), ValidatedPhysician, PatientFieldEnum.PrimaryCareProvider);
    }

    private bool ValidateNurseryType()
    {
      return Validate(nameof(ValidatedNurseryType), ValidatedNurseryType, PatientFieldEnum.NurseryType);
    }

    private bool ValidateInsurance()
    {
      return Validate(nameof(ValidatedInsurance), ValidatedInsurance, PatientFieldEnum.Insurance);
    }

    private bool ValidateFirstNameOfMother()
    {
      return Validate(nameof(ValidatedFirstNameOfMother), ValidatedFirstNameOfMother, PatientFieldEnum.MothersFirstName);
    }

    private bool ValidateLastNameOfMother()
    {
      return Validate(nameof(ValidatedLastNameOfMother), ValidatedLastNameOfMother, PatientFieldEnum.MothersLastName);
    }

    private bool ValidateBirthFacility()
    {
      return Validate(nameof(ValidatedBirthFacility), ValidatedBirthFacility, PatientFieldEnum.BirthFacility);
    }

    /// <summary>
    /// Shared by the remaining fields: it clears the old message, then posts the mandatory-field
    /// message only when the value is null or empty and the field is mandatory. For example, an
    /// empty physician passes unless PrimaryCareProvider is mandatory.
    /// </summary>
    private bool Validate(string propertyName, string propertyValue, PatientFieldEnum field)
    {
      PostValidationError(propertyName);
      var isInvalid = string.IsNullOrEmpty(propertyValue) &&
                      PatientFieldListService.IsMandatory(field);
      if (isInvalid)
      {
        PostValidationError(propertyName, Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
      }

      return isInvalid == false;
    }

    private void PostValidationError(string propertyName, string message = null)
    {
      // Removing first and then adding keeps at most one message per property. Called without a
      // message, it only clears.
      errors.TryRemove(propertyName, out _);
      if (message != null)
      {
        errors.TryAdd(propertyName, message);
      }

      // Raised even when there was nothing to remove or add, so bindings re-read the error state
      // after every validation.
      ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
    }

    private void ClearInputFields()
    {
      // AdditionalInformation is created here because Create writes into it without checking for
      // null.
      NewPatient = new PatientRecord {AdditionalInformation = new AdditionalInformation()};

      // Written to the field rather than the property so that the setter's ID validation does not
      // run and post a mandatory-field error on a freshly reset form.
      validatedPatientId = string.Empty;
      OnPropertyChanged(nameof(ValidatedPatientId));
      // Must be set before ValidatedBirthDate, because that setter refuses dates later than
      // TodaysDate and would otherwise compare against the date of the previous reset.
      TodaysDate = DateTime.Today;

      // Yields DateTime.MinValue, which ValidateBirthDate treats as missing, when the configured
      // default is Empty, and the current day otherwise.
      ValidatedBirthDate = patientDetailFieldListService
        .GetDefaultValueStrategy(PatientDetailFieldEnum.BirthDate) == PatientDetailFieldDefaultValueFlags.Empty
        ? DateTime.MinValue
        : TodaysDate;

      IsPinned = false;

      PostValidationError(nameof(ValidatedPatientId));
      // These setters run their validators and can post mandatory-field errors on the empty
      // values. A setter whose value is already empty returns early and validates nothing.
      ValidatedLastName = string.Empty;
      ValidatedFirstName = string.Empty;

      ValidatedGender = Gender.None;
      ValidatedScreeningConsent = null;
      ValidatedTrackingConsent = null;

      ValidatedOtherRiskFactor = string.Empty;
      ValidatedEthnicity = string.Empty;

      ValidatedTimeOfBirth = null;

      ValidatedTrackingId = string.Empty;
      ValidatedPhysician = string.Empty;
      ValidatedNurseryType = string.Empty;
      ValidatedInsurance = string.Empty;

      ValidatedFirstNameOfMother = string.Empty;
      ValidatedLastNameOfMother = string.Empty;
      ValidatedBirthFacility = string.Empty;

      // Clears every error, including those just posted by the setters above, so a reset form
      // opens without any messages. This block must stay after those assignments.
      PostValidationError(nameof(ValidatedLastName));
      PostValidationError(nameof(ValidatedFirstName));
      PostValidationError(nameof(ValidatedGender));
      PostValidationError(nameof(ValidatedBirthDate));
      PostValidationError(nameof(ValidatedScreeningConsent));
      PostValidationError(nameof(ValidatedTrackingConsent));
      PostValidationError(nameof(ValidatedOtherRiskFactor));
      PostValidationError(nameof(ValidatedEthnicity));
      PostValidationError(nameof(ValidatedTimeOfBirth));
      PostValidationError(nameof(ValidatedTrackingId));
      PostValidationError(nameof(ValidatedPhysician));
      PostValidationError(nameof(ValidatedNurseryType));
      PostValidationError(nameof(ValidatedInsurance));
      PostValidationError(nameof(ValidatedFirstNameOfMother));
      PostValidationError(nameof(ValidatedLastNameOfMother));
      PostValidationError(nameof(ValidatedBirthFacility));
    }

    /// <summary>
    /// Returns a single-element array with the stored message, or null when the property has no
    /// error.
    /// </summary>
    public IEnumerable GetErrors(string propertyName)
    {
      return errors.TryGetValue(propertyName, out var error) ? new[] {error} : null;
    }

    public override void OnNavigatedTo(NavigationContext navigationContext)
    {
      base.OnNavigatedTo(navigationContext);
      // Subscribed here and removed in OnNavigatedFrom, so the handler is attached only while the
      // view is shown.
      Application.Current.MainWindow.SizeChanged += HandleMainWindowChanges;
      AdjustMaxHeight();
      // Creates the first NewPatient and sets the defaults. Until this runs, NewPatient is null
      // and Create cannot copy values into it.
      ClearInputFields();
    }

    public override void OnNavigatedFrom(NavigationContext navigationContext)
    {
      base.OnNavigatedFrom(navigationContext);
      Application.Current.MainWindow.SizeChanged -= HandleMainWindowChanges;
    }
    private void HandleMainWindowChanges(object _, SizeChangedEventArgs __)
    {
      AdjustMaxHeight();
    }

    private void AdjustMaxHeight()
    {
      // Subtracts a fixed 50 from the main window's current height; a window 900 high gives a
      // dialog limit of 850.
      MaxDialogHeight = Application.Current.MainWindow.ActualHeight - 50;
      OnPropertyChanged(nameof(MaxDialogHeight));
    }
  }
}
