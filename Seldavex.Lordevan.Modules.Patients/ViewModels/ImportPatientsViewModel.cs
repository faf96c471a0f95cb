/*
 * Imports patients from a file: the user picks an import format and then a file, ImportService
 * reads that file into a patient list, and the patients selected there are imported through
 * ImportService. Merge conflicts go to a dialog. IsLoading blocks both async commands while a read
 * or an import runs. Changing the format or navigating away clears the chosen file and resets the
 * service. After each import the user is asked whether to delete the source file, and the outcome
 * is sent to the tracker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Services.Import;
using Seldavex.Lordevan.Services.Patients;
using Seldavex.Lordevan.Services.Patients.Import;
using ImportService = Seldavex.Lordevan.Services.Import.ImportService;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;
using log4net;
using DRATELIO.Common.Tracking.Wpf;
using Prism.Commands;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Patients.ViewModels
{
    internal class ImportPatientsViewModel : NavigationViewModelBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ImportPatientsViewModel));

        private bool isLoading;
        private FileFormat selectedImportFormat;
        private readonly IDialogPresenter dialogPresenter;
        private readonly INotificationService notificationService;

        public ImportPatientsViewModel(IDialogPresenter dialogPresenter, IPatientDataStore dbPatientDataStore,
                                       ImportFilePatientDataStore importFilePatientDataStore,
                                       INotificationService notificationService, FileFormatProvider fileFormatProvider)
        {
            this.dialogPresenter = dialogPresenter;
            this.notificationService = notificationService;

            // SupportedImportFormats is static and is reassigned by every constructed instance.
            // OnNavigatedFrom takes its First(), so this collection must not be empty.
            SupportedImportFormats = fileFormatProvider.GetImportFileFormats();

            ImportService = new ImportService(dbPatientDataStore, importFilePatientDataStore);

            // Both async commands can run only while IsLoading is false. The IsLoading setter
            // raises CanExecuteChanged so bound buttons re-check this predicate.
            SelectFileCommand = DelegateCommand.FromAsyncHandler(SelectFileAsync, () => !IsLoading);
            // SortByCommand has no can-execute predicate, so sorting stays available while
            // loading.
            SortByCommand     = new DelegateCommand<object>(SortBy);

            ImportSelectedCommand = DelegateCommand.FromAsyncHandler(ImportSelectedAsync, () => !IsLoading);
        }

        protected override string ViewName => ViewNames.ImportPatientsView;

        public static IEnumerable<FileFormat> SupportedImportFormats { get; private set; }

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                // Returning early on an unchanged value avoids redundant PropertyChanged and
                // CanExecuteChanged notifications.
                if (isLoading == value)
                    return;

                isLoading = value;
                OnPropertyChanged();

                // Disable other buttons to not cause problems with loading/busy indicator.
                SelectFileCommand.RaiseCanExecuteChanged();
                ImportSelectedCommand.RaiseCanExecuteChanged();
            }
        }

        public FileFormat SelectedImportFormat
        {
            get => selectedImportFormat;
            set
            {
                if (value == selectedImportFormat)
                    return;

                selectedImportFormat = value;
                OnPropertyChanged();
                // A file read with the previous format no longer matches, so the chosen file name
                // and the service's loaded data are discarded.
                Reset();
            }
        }

        /// <summary>
        /// This auto-property raises no change notification. Every code path that assigns it raises
        /// PropertyChanged for ImportFileName and IsFileSelected by hand.
        /// </summary>
        public string ImportFileName { get; set; }

        public bool IsFileSelected => !string.IsNullOrEmpty(ImportFileName);

        #region ImportService

        public ImportService ImportService { get; }

        public PatientListService PatientListService => ImportService.PatientListService;

        #endregion

        #region Commands

        public DelegateCommand SelectFileCommand { get; }
        public DelegateCommand<object> SortByCommand { get; }

        public DelegateCommand ImportSelectedCommand { get; }

        private async Task SelectFileAsync()
        {
            // The open-file filter is built from the format that is currently selected.
            var fileFilter = FileFormatProvider.GetFileFormatFilter(SelectedImportFormat, false);
            // filterIndex is passed by ref, but its value after the dialog is not used.
            int filterIndex = 0;
            var fileName = dialogPresenter.ShowOpenFileDialog(fileFilter, ref filterIndex, null);
            ImportFileName = fileName;
            OnPropertyChanged(nameof(ImportFileName));
            OnPropertyChanged(nameof(IsFileSelected));

            // An empty name leaves the view with no file selected, and no read is attempted.
            if (string.IsNullOrEmpty(fileName))
                return;

            IsLoading = true;
            var success = await ImportService.ReadFileAsync(SelectedImportFormat, fileName, null);
            IsLoading = false;

            if (success)
                return;

            // This dialog is shown only when ReadFileAsync reports failure. Its result is ignored.
            await dialogPresenter.ShowGenericDialog(
                Strings.ImportPatients_ImportError_InvalidFile_Title,
                Strings.ImportPatients_ImportError_InvalidFile,
                string.Empty,
                Strings.Dialog_Button_Ok);
        }

        private void SortBy(object sortProperty)
        {
            PatientListService.Filtering.SortProperty = (SortProperty)sortProperty;
        }

        private async Task ImportSelectedAsync()
        {
            IsLoading = true;

            // The count is captured before the import runs so the tracked SelectedPatients value
            // describes what the user chose to import.
            var selectedPatientCount  = PatientListService.NumberOfSelectedOverviews;

            // Conflicts are handed to MergeConflictCallback, one dialog per conflicting patient,
            // with ExistingPatientWins as the strategy.
            ImportSummary summary = await ImportService.ImportSelectedAsync(MergeConflictCallback, MergeStrategy.ExistingPatientWins);
            IsLoading = false;

            // deleteFile records the user's choice and fileDeleted records whether deletion
            // succeeded. The tracking event reports both.
            var deleteFile = false;
            var fileDeleted = false;
            // Yes is the last button argument and comes back as Ok. Any other result
            // keeps the file.
            var result = await dialogPresenter.ShowGenericDialog(
                Strings.ImportPatients_ImportFinished,
                $"{summary.ToReadableSummary()}" +
                $"\n\n"                                      +
                $"{Strings.ImportPatients_Question_DeleteFile}",
                Strings.No,
                Strings.Yes);

            // Yes is passed as the last button and comes back as Ok, so only a Yes answer deletes
            // the file.
            if (result == GenericDialogResult.Ok)
            {
                try
                {
                    // This is set before the delete so a failed deletion is tracked as
                    // DeleteFile=Yes, FileDeleted=No.
                    deleteFile = true;
                    System.IO.File.Delete(ImportFileName);

                    // The file name is cleared only after Delete returns. If Delete throws, the
                    // file stays selected.
                    ImportFileName = string.Empty;
                    OnPropertyChanged(nameof(ImportFileName));
                    OnPropertyChanged(nameof(IsFileSelected));

                    fileDeleted = true;
                }
                catch (Exception ex)
                {
                    // A failed delete is tracked, logged and shown to the user as a notification
                    // with the exception message. The import that already ran is kept.
                    Tracker.Instance.TrackException(ex, false);
                    Log.Error(ex);
                    notificationService.Notify(
                        header: nameof(ImportPatientsViewModel),
                        message: string.Format(Strings.ImportPatientsViewModel_DeleteFile_Error, ex.Message));
                }
            }

            // The selection is cleared whether or not the file was deleted.
            PatientListService.AreAllSelected = false;

            // The import format serves as the event label. FilePatients counts every overview in
            // the list, not just the selected ones.
            Tracker.Instance.TrackEvent("IMPORT", "Patients", $"{SelectedImportFormat}", properties:
                new List<Tuple<string, string>>
                {
                    new Tuple<string, string>("FilePatients"    , $"{ImportService.PatientListService.PatientOverviews.Count}"),
                    new Tuple<string, string>("SelectedPatients", $"{selectedPatientCount}"),
                    new Tuple<string, string>("DeleteFile"       , deleteFile ? "Yes" : "No"),
                    new Tuple<string, string>("FileDeleted"      , fileDeleted ? "Yes" : "No")
                });
        }

        /// <summary>
        /// Opens the merge view for one conflicting patient, passing the new overview and the
        /// automatically merged data, and returns the resolution the user picked.
        /// </summary>
        private async Task<MergeConflictResolutionData> MergeConflictCallback(
            IPatientOverview          patientOverview,
            List<MergedData>          mergedData)
        {
            var parameters = new NavigationParameters
            {
                {
                    MergeDialogParameters.Key,
                    new MergeDialogParameters
                    {
                        NewPatientOverview        = patientOverview,
                        AutoMergedDataCollection = mergedData
                    }
                }
            };

            var result = await dialogPresenter.ShowDialog(ViewNames.MergePatientsView, parameters);
            // The cast yields null when the dialog result under that key is not a
            // MergeDialogResult.
            var resolution = result[MergeDialogResult.Key] as MergeDialogResult;

            // When no resolution comes back, KeepBoth is used as the fallback.
            return resolution?.MergeConflictResolutionData ?? new MergeConflictResolutionData { Resolution = ConflictResolution.KeepBoth};
        }

        #endregion

        /// <summary>
        /// Clears the chosen file, notifies both bound properties, and resets the service's loaded
        /// patient data.
        /// </summary>
        private void Reset()
        {
            ImportFileName = string.Empty;
            OnPropertyChanged(nameof(ImportFileName));
            OnPropertyChanged(nameof(IsFileSelected));
            ImportService.Reset();
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            base.OnNavigatedFrom(navigationContext);
            Reset();
            // The format goes back to the first supported one. Its setter calls Reset again only
            // when the format actually changes.
            SelectedImportFormat = SupportedImportFormats.First();
        }
    }
}
