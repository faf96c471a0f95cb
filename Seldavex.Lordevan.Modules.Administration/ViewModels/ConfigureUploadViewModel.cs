/*
 * A view model for a dialog that edits the settings of the upload service supplied by
 * UploadServiceProvider, whether for an FTP server or WebDAV. OnNavigatedTo copies the service's
 * current settings into the bound properties and builds the export format list.
 * TestConnectionAsync tries a connection using the unsaved values. SaveChanges validates the
 * input, writes the values back into the service, sends a tracking event and closes the dialog.
 * Validation results are kept as at most one message per property name and reported through
 * INotifyDataErrorInfo. OnNavigatedTo must run before SaveChanges, because ExportFormats is only
 * created there.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.MaterialDesign.Controls;
using Seldavex.Lordevan.MaterialDesign.Converters;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Services.Upload;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;
using DRATELIO.Common.Tracking.Wpf;
using Prism.Commands;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Administration.ViewModels
{
    internal class ConfigureUploadViewModel : NavigationViewModelBase, IDialogAware, INotifyDataErrorInfo
    {
        private string address;
        private string username;
        private string password;
        private string uploadPath;
        private bool includeTimeStampInFileName;
        private FormatType selectedFormatType;
        private string dateTimeFormat;
        private bool isLoading;
        private bool? connectionTestResult;

        /// <summary>
        /// Holds at most one message per property name. A missing key means that property has no
        /// error, and HasErrors is true while any entry remains.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> errors = new ConcurrentDictionary<string, string>();
        private readonly UploadServiceProvider uploadServiceProvider;
        private readonly FileFormatProvider fileFormatProvider;

        private readonly FileFormatToStringConverter exportFormatToStringConverter = new FileFormatToStringConverter();
        /// <summary>
        /// Maps each handling mode to its display text. OnNavigatedTo looks up the service's
        /// current mode with First, so a mode that is not a key here makes that call throw
        /// InvalidOperationException.
        /// </summary>
        public static readonly Dictionary<EncryptedFileHandling, string> EncryptedFileHandlings =
            new Dictionary<EncryptedFileHandling, string>
            {
                { EncryptedFileHandling.NotEncryptedFiles, Strings.ConfigureUploadView_EncryptedFileHandling_NoEncryptedFiles },
                { EncryptedFileHandling.Both, Strings.ConfigureUploadView_EncryptedFileHandling_EncryptedAndRawFiles },
                { EncryptedFileHandling.EncryptedFilesOnly, Strings.ConfigureUploadView_EncryptedFileHandling_OnlyEncryptedFiles }
            };
        /// <summary>
        /// Produces 14 digits: four-digit year, then month, day, 24-hour hour, minute and second,
        /// each two digits, with no separators.
        /// </summary>
        private const string DefaultDateTimeFormat = "yyyyMMddHHmmss";

        public ConfigureUploadViewModel(UploadServiceProvider uploadServiceProvider, FileFormatProvider fileFormatProvider)
        {
            this.uploadServiceProvider = uploadServiceProvider;
            this.fileFormatProvider = fileFormatProvider;

            // Wraps the async handler so the command can start the connection test without
            // blocking the UI thread.
            TestConnectionCommand = DelegateCommand.FromAsyncHandler(TestConnectionAsync);
            CancelCommand = new DelegateCommand(() => RequestClose());
            SaveCommand = new DelegateCommand(SaveChanges);
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        protected override string ViewName => ViewNames.ConfigureUploadView;
        public NavigationParameters Result { get; }

        public Action RequestClose { get; set; }
        public DelegateCommand TestConnectionCommand { get; }
        public DelegateCommand CancelCommand { get; }
        public DelegateCommand SaveCommand { get; }

        public TrulyObservableCollection<MultiSelectItem> ExportFormats { get; private set; }
        public string ErrorMessage { get; private set; }
        public UploadTarget Target { get; private set; }

        #region Authentication
        public string Address
        {
            get => address;
            set
            {
                // The address, username and password setters share one pattern. Identical values
                // return early so no notification fires. Any earlier test result is cleared,
                // because it no longer matches the input. Validation then runs at once, so a
                // "mandatory field" error shows while the user types.
                if (value == address) return;
                address = value;
                ConnectionTestResult = null;
                OnPropertyChanged(nameof(Address));
                ValidateAddress();
            }
        }

        public string Username
        {
            get => username;
            set
            {
                if (value == username) return;
                username = value;
                ConnectionTestResult = null;
                OnPropertyChanged(nameof(Username));
                ValidateUsername();
            }
        }

        public string Password
        {
            get => password;
            set
            {
                if (value == password) return;
                password = value;
                ConnectionTestResult = null;
                OnPropertyChanged(nameof(Password));
                ValidatePassword();
            }
        }

        /// <summary>
        /// These are plain auto-properties that raise no change notification. OnNavigatedTo raises
        /// PropertyChanged for them itself after loading.
        /// </summary>
        public bool UseSsl { get; set; }
        public bool UsePassiveMode { get; set; }
        #endregion

        #region Upload Path
        /// <summary>
        /// The upload path is optional. When it is empty, TestConnectionAsync skips the directory
        /// check.
        /// </summary>
        public string UploadPath
        {
            get => uploadPath;
            set
            {
                if (value == uploadPath) return;
                uploadPath = value;
                ConnectionTestResult = null;
                OnPropertyChanged(nameof(UploadPath));
            }
        }
        #endregion

        #region Filename
        /// <summary>
        /// FileName raises no notification of its own, so OnNavigatedTo raises it after loading.
        /// </summary>
        public string FileName { get; set; }

        public bool IncludeTimeStampInFileName
        {
            get => includeTimeStampInFileName;
            set
            {
                if (value == includeTimeStampInFileName) return;

                includeTimeStampInFileName = value;
                OnPropertyChanged(nameof(IncludeTimeStampInFileName));

                // Turning the timestamp off puts the format choice and pattern back to the
                // defaults, so turning it on again starts from the default pattern.
                if (!value)
                {
                    SelectedFormatType = FormatType.Default;
                    DateTimeFormat = DefaultDateTimeFormat;
                }

                OnPropertyChanged(nameof(CanSelectDateTimeFormat));
                OnPropertyChanged(nameof(CanEditCustomDateTimeFormat));
            }
        }

        /// <summary>
        /// Both CanSelectDateTimeFormat and CanEditCustomDateTimeFormat disable the date controls
        /// while a connection test runs (IsLoading) or when no timestamp is wanted.
        /// </summary>
        public bool CanSelectDateTimeFormat => !IsLoading && IncludeTimeStampInFileName;

        /// <summary>
        /// Returns a new two-element array on each read.
        /// </summary>
        public static FormatType[] DateTimeFormatTypes => new[] { FormatType.Default, FormatType.Custom };
        public FormatType SelectedFormatType
        {
            get => selectedFormatType;
            set
            {
                if (value == selectedFormatType) return;

                selectedFormatType = value;
                OnPropertyChanged(nameof(SelectedFormatType));
                OnPropertyChanged(nameof(IsCustomDateTimeFormat));

                // Any change of format type, in either direction, resets the pattern. Switching to
                // Custom therefore starts with the default pattern already filled in.
                DateTimeFormat = DefaultDateTimeFormat;
            }
        }

        public bool IsCustomDateTimeFormat => SelectedFormatType == FormatType.Custom;

        public bool CanEditCustomDateTimeFormat => !IsLoading && IncludeTimeStampInFileName;

        public string DateTimeFormat
        {
            get => dateTimeFormat;
            set
            {
                if (value == dateTimeFormat) return;

                dateTimeFormat = value;
                OnPropertyChanged(nameof(DateTimeFormat));
                // DateFormatExample is the one place where DateTimeFormat is validated. Reading it
                // runs TryFormatDate, which posts or clears the DateTimeFormat error.
                OnPropertyChanged(nameof(DateFormatExample));
            }
        }

        public string DateFormatExample => TryFormatDate();
        #endregion

        #region Encrypted Files
        public KeyValuePair<EncryptedFileHandling, string> SelectedEncryptedFileHandling { get; set; }

        #endregion

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (value == isLoading) return;
                isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
                OnPropertyChanged(nameof(CanSelectDateTimeFormat));
                OnPropertyChanged(nameof(CanEditCustomDateTimeFormat));
            }
        }

        public bool? ConnectionTestResult
        {
            get => connectionTestResult;
            set
            {
                if (value == connectionTestResult) return;
                connectionTestResult = value;
                OnPropertyChanged(nameof(ConnectionTestResult));
            }
        }

        /// <summary>
        /// Also counts a DateTimeFormat error left by TryFormatDate, even though ValidateInputs
        /// does not check that property.
        /// </summary>
        public bool HasErrors => errors.Any();

        /// <summary>
        /// Uses the current field values, not the saved ones, so settings can be checked before
        /// saving.
        /// </summary>
        private async Task TestConnectionAsync()
        {
            ConnectionTestResult = null;
            ErrorMessage = null;
            OnPropertyChanged(nameof(ErrorMessage));
            IsLoading = true;

            var uploadClient = CreateUploadClient();
            var connectResult = await uploadClient.ConnectAsync();
            // The directory step runs only after a successful connect and only when a path is
            // given. It replaces connectResult, so the result shown is the directory step's
            // result.
            if (connectResult.Success && !string.IsNullOrEmpty(UploadPath))
            {
                connectResult = await uploadClient.TryEnsureDirectoryExistsAsync(UploadPath);
            }

            ConnectionTestResult = connectResult.Success;
            // On failure the message comes from the result's Exception and is shown through
            // ErrorMessage.
            if (ConnectionTestResult != true)
            {
                ErrorMessage = connectResult.Exception.Message;
                OnPropertyChanged(nameof(ErrorMessage));
            }

            IsLoading = false;
        }

        private void SaveChanges()
        {
            // Runs every field check so errors appear even for fields the user never touched. If
            // any error remains, the method returns and the dialog stays open.
            ValidateInputs();
            if (HasErrors)
            {
                return;
            }

            // Writes into the service returned by the provider, which is the same source
            // OnNavigatedTo read from.
            IUploadService uploadService = uploadServiceProvider.Get();
            uploadService.Address = Address;
            uploadService.Username = Username;
            uploadService.Password = Password;
            uploadService.UploadPath = UploadPath;
            uploadService.FileName = FileName;
            uploadService.AppendDateTime = IncludeTimeStampInFileName;
            uploadService.UseDefaultFormat = SelectedFormatType == FormatType.Default;
            uploadService.DateTimeFormat = DateTimeFormat;
            uploadService.EncryptedFileHandling = SelectedEncryptedFileHandling.Key;
            // The cast holds because InitializeExportFormats builds each item with a FileFormat as
            // its content. Only ticked items are kept.
            uploadService.SupportedExportFormats = ExportFormats
                .Where(i => i.IsSelected)
                .Select(i => (FileFormat)i.Content)
                .ToArray();

            // SSL and passive mode exist only on the FTP service, so for other targets these
            // settings are not stored.
            if (uploadService is FtpUploadService ftpUploadService)
            {
                ftpUploadService.UseSsl = UseSsl;
                ftpUploadService.UsePassiveMode = UsePassiveMode;
            }

            // Builds name/value pairs for the tracking event, with flags written as "Yes" or "No".
            var data = new List<Tuple<string, string>>
            {
                Tuple.Create("Target", $"{uploadService.UploadTarget}"),
                Tuple.Create("UseSSL", UseSsl ? "Yes" : "No"),
                Tuple.Create(nameof(FtpUploadService.UsePassiveMode), UsePassiveMode ? "Yes" : "No"),
                Tuple.Create(nameof(IUploadService.AppendDateTime), IncludeTimeStampInFileName ? "Yes" : "No"),
                Tuple.Create(nameof(FormatType), $"{SelectedFormatType}"),
                Tuple.Create(nameof(IUploadService.DateTimeFormat), DateTimeFormat),
                Tuple.Create(nameof(IUploadService.EncryptedFileHandling), $"{SelectedEncryptedFileHandling.Key}")
            };

            // Adds one pair for each non-special format, marked "Yes" if the saved list contains
            // it. For example, a format the user left unticked is reported as "No".
            data.AddRange(FileFormatProvider.AllNonSpecialFormats
                .Select(fileFormat => new Tuple<string, string>($"{fileFormat}", uploadService.SupportedExportFormats.Contains(fileFormat) ? "Yes" : "No")));
            
            Tracker.Instance.TrackEvent("SAVE", "FtpUpload", null, null, false, data);

            // Closes only after a successful save, since the validation failure path returned
            // earlier.
            RequestClose?.Invoke();
        }

        /// <summary>
        /// DateTimeFormat is not checked here. Its error comes from TryFormatDate when
        /// DateFormatExample is read.
        /// </summary>
        private void ValidateInputs()
        {
            ValidateAddress();
            ValidateUsername();
            ValidatePassword();
            ValidateSupportedExportFormats();
        }

        private void ValidateAddress()
        {
            Validate(nameof(Address), Address, Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
        }

        private void ValidateUsername()
        {
            Validate(nameof(Username), Username, Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
        }

        private void ValidatePassword()
        {
            Validate(nameof(Password), Password, Strings.Patients_AddPatient_ErrorMessage_MandatoryField);
        }

        /// <summary>
        /// Clears the old error first and then adds a new one only when the value is null or empty.
        /// A value made only of spaces passes. Each call raises ErrorsChanged, even when nothing
        /// changed.
        /// </summary>
        private void Validate(string propertyName, string propertyValue, string errorMessage)
        {
            PostValidationError(propertyName);
            if (string.IsNullOrEmpty(propertyValue))
            {
                PostValidationError(propertyName, errorMessage);
            }
        }

        private void ValidateSupportedExportFormats()
        {
            PostValidationError(nameof(ExportFormats));
            // All returns true for an empty list, so the error is also posted when the provider
            // offers no formats at all.
            if (ExportFormats.All(i => !i.IsSelected))
            {
                PostValidationError(nameof(ExportFormats), Strings.ConfigureUploadView_Error_NoExportFormatSelected);
            }
        }

        /// <summary>
        /// When preselectedValues is null, no item starts ticked. Each item's label comes from the
        /// format converter, using the current UI culture.
        /// </summary>
        private void InitializeExportFormats(FileFormat[] preselectedValues = null)
        {
            if (ExportFormats != null)
            {
                // Unsubscribes from the old collection so it no longer triggers validation once it
                // is replaced.
                ExportFormats.PropertyChanged -= OnExportFormatSelectionChanged;
                ExportFormats = null;
            }

            var items = new List<MultiSelectItem>();

            items.AddRange(fileFormatProvider
                .GetExportFileFormats()
                .Select(e => new MultiSelectItem(
                    e,
                    (string) exportFormatToStringConverter.Convert(e, typeof(string), null, CultureInfo.CurrentUICulture),
                    preselectedValues?.Contains(e) ?? false)));

            ExportFormats = new TrulyObservableCollection<MultiSelectItem>(items);
            // Any PropertyChanged from the new collection re-runs the "at least one format" check.
            ExportFormats.PropertyChanged += OnExportFormatSelectionChanged;
            OnPropertyChanged(nameof(ExportFormats));
        }

        private void OnExportFormatSelectionChanged(object sender, PropertyChangedEventArgs args)
        {
            ValidateSupportedExportFormats();
        }

        /// <summary>
        /// Validates the pattern and returns an example built from the current time. For example,
        /// the default pattern gives a 14-digit string.
        /// </summary>
        private string TryFormatDate()
        {
            PostValidationError(nameof(DateTimeFormat));
            // An empty pattern is rejected here, because DateTime.ToString treats an empty format
            // as the general format and would not fail.
            if (string.IsNullOrEmpty(DateTimeFormat))
            {
                PostValidationError(nameof(DateTimeFormat), Strings.ConfigureUploadView_Error_NoFormat);
                return string.Empty;
            }

            try
            {
                return DateTime.Now.ToString(DateTimeFormat, CultureInfo.CurrentCulture);
            }
            catch
            {
                // Catches the exception ToString throws for a pattern it cannot use. It records an
                // error and shows an empty example.
                PostValidationError(nameof(DateTimeFormat), Strings.ConfigureUploadView_Error_InvalidFormat);
                return string.Empty;
            }
        }

        /// <summary>
        /// Values go through the property setters, so empty mandatory fields are flagged as soon as
        /// the dialog opens, and any previous test result is cleared.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            var uploadService = uploadServiceProvider.Get();

            Target = uploadService.UploadTarget;
            OnPropertyChanged(nameof(Target));
            Address = uploadService.Address;
            Username = uploadService.Username;
            Password = uploadService.Password;
            UploadPath = uploadService.UploadPath;
            FileName = uploadService.FileName;
            OnPropertyChanged(nameof(FileName));
            // The order matters here. The timestamp flag is set before the format type, because
            // setting it to false resets the format type and pattern. The format type is set
            // before the pattern, because changing the type overwrites DateTimeFormat.
            IncludeTimeStampInFileName = uploadService.AppendDateTime;
            SelectedFormatType = uploadService.UseDefaultFormat ? FormatType.Default : FormatType.Custom;
            // When the service uses the default format, its stored pattern is ignored and the
            // default pattern is shown.
            DateTimeFormat = SelectedFormatType == FormatType.Default ? DefaultDateTimeFormat : uploadService.DateTimeFormat;
            SelectedEncryptedFileHandling =
                EncryptedFileHandlings
                    .First(e => e.Key == uploadService.EncryptedFileHandling);
            OnPropertyChanged(nameof(SelectedEncryptedFileHandling));

            if (uploadService is FtpUploadService ftpUploadService)
            {
                UseSsl = ftpUploadService.UseSsl;
                OnPropertyChanged(nameof(UseSsl));
                UsePassiveMode = ftpUploadService.UsePassiveMode;
                OnPropertyChanged(nameof(UsePassiveMode));
            }

            InitializeExportFormats(uploadService.SupportedExportFormats);
        }

        /// <summary>
        /// Returns null when the property has no error, or a one-element list holding its message.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (!errors.TryGetValue(propertyName, out var propertyError))
            {
                return null;
            }

            return new List<string>
            {
                propertyError
            };
        }

        /// <summary>
        /// A null message only clears the existing error. A non-null message replaces it.
        /// ErrorsChanged fires in both cases.
        /// </summary>
        private void PostValidationError(string propertyName, string message = null)
        {
            errors.TryRemove(propertyName, out _);
            if (message != null)
            {
                errors.TryAdd(propertyName, message);
            }

            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        private IUploadClient CreateUploadClient()
        {
            // Chooses the client from the provider's Target, not from the Target property, and
            // passes the current unsaved field values. A target not listed here throws
            // InvalidOperationException.
            switch (uploadServiceProvider.Target)
            {
                case UploadTarget.FtpServer:
                    return new FtpClient(Address, Username, Password, UseSsl, UsePassiveMode);
                case UploadTarget.WebDav:
                    return new WebDavClient(Address, Username, Password);
                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
