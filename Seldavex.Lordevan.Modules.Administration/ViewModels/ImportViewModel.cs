/*
 * Backs the administration import tab, which has two separate import paths. The configuration path
 * asks for a file, passes its name to the import-settings dialog and shows the result dialog only
 * if that dialog returns a ConfigurationImportResult. The pick-list path first reads a chosen
 * directory into PickListService on a background thread while IsLoading disables both pick-list
 * commands. It then confirms with the user, imports each selected pick list, tracks which targets
 * were chosen and shows the per-list results. Leaving the view clears the directory and the loaded
 * pick lists.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Modules.Administration.Converters;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Services.Import;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;
using DRATELIO.Common.Tracking.Wpf;
using Prism.Commands;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Administration.ViewModels {
    internal class ImportViewModel : NavigationViewModelBase {
        private bool isLoading;
        private readonly PickListImportService pickListImportService;
        private readonly IDialogPresenter dialogPresenter;
        /// <summary>
        /// Used only to turn pick-list targets into display text for the confirmation message.
        /// </summary>
        private readonly PickListTargetToStringConverter converter = new PickListTargetToStringConverter();

        public ImportViewModel(PickListService pickListService, PickListImportService pickListImportService, IDialogPresenter dialogPresenter) {
            PickListService = pickListService;
            this.pickListImportService = pickListImportService;
            this.dialogPresenter = dialogPresenter;

            // Has no can-execute condition, so it stays available while a directory is loading.
            ImportConfigurationFileCommand = DelegateCommand.FromAsyncHandler(ImportConfigurationFile);
            SelectDirectoryCommand = DelegateCommand.FromAsyncHandler(SelectDirectoryAsync, () => !IsLoading);
            ImportSelectedCommand = DelegateCommand.FromAsyncHandler(ImportSelectedAsync, () => !IsLoading);
        }

        protected override string ViewName => ViewNames.ImportView;
        public PickListService PickListService { get; }
        public DelegateCommand ImportConfigurationFileCommand { get; }
        public DelegateCommand SelectDirectoryCommand { get; }
        public DelegateCommand ImportSelectedCommand { get; }

        /// <summary>
        /// Raising can-execute on both pick-list commands disables them while a directory is being
        /// read and re-enables them afterwards.
        /// </summary>
        public bool IsLoading {
            get => isLoading;
            set {
                if (isLoading == value) {
                    return;
                }

                isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
                SelectDirectoryCommand.RaiseCanExecuteChanged();
                ImportSelectedCommand.RaiseCanExecuteChanged();
            }
        }

        public string ImportDirectory { get; set; }
        public bool IsDirectorySelected => !string.IsNullOrEmpty(ImportDirectory);

        private async Task ImportConfigurationFile() {
            // The dialog opens in the user's Personal folder with the configuration file filter. A
            // null or empty name means the user cancelled.
            int filterIndex = 0; string fileName = dialogPresenter.ShowOpenFileDialog(FileFormatProvider.GetFileFormatFilter(FileFormat.Configuration, false), ref filterIndex, Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            if (string.IsNullOrEmpty(fileName)) {
                return;
            }

            NavigationParameters parameters = new NavigationParameters { { "FileName", fileName } };

            // The returned parameters are the settings dialog's Result, which carries the import
            // outcome when an import ran.
            NavigationParameters settingsParameters = await dialogPresenter.ShowDialog(ViewNames.ImportSettingsView, parameters);

            // The ?. guards against a null parameter set. The type test fails for a missing entry,
            // and in both cases no result dialog is shown.
            if (settingsParameters?[ConfigurationImportResult.NavigationParameterKey] is ConfigurationImportResult) {
                await dialogPresenter.ShowDialog(ViewNames.ImportSettingsResultView, settingsParameters);
            }
        }

        /// <summary>
        /// Async.
        /// Reads the directory contents into picklists and puts them to the observable list.
        /// </summary>
        private async Task SelectDirectoryAsync() {
            string directoryName = dialogPresenter.ShowOpenDirectoryDialog();
            // Stored and announced before the empty check, so cancelling the directory dialog also
            // clears the previously shown directory.
            ImportDirectory = directoryName;
            OnPropertyChanged(nameof(ImportDirectory));
            OnPropertyChanged(nameof(IsDirectorySelected));

            if (string.IsNullOrEmpty(directoryName)) {
                return;
            }

            // The finally block resets IsLoading even when reading throws, so the commands are
            // re-enabled.
            IsLoading = true;
            try {
                await Task.Run(() => PickListService.ReadDirectory(directoryName));
            } finally {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Async.
        /// Imports all the selected picklists into the database.
        /// </summary>
        private async Task ImportSelectedAsync() {
            var result = await dialogPresenter.ShowGenericDialog(GetConfirmMessage(), DialogType.YesNo);

            // Any answer other than Ok aborts before anything is imported.
            if (result != GenericDialogResult.Ok) {
                return;
            }

            var importResultList = new PickListImportResultList();

            // Selected pick lists are imported one by one on a background thread. Results are
            // collected in the same order.
            await Task.Run(() => {
                foreach (PickList pickList in PickListService.PickLists.Where(b => b.IsSelected)) {
                    importResultList.Items.Add(pickListImportService.Import(pickList));
                }
            });

            // Tracks a fixed set of targets. Each is marked Yes when at least one selected pick
            // list has that target. Targets outside this list are not reported.
            var trackingProperties = new[] {
                PickListTarget.YesNoUnknown, 
                PickListTarget.AuditoryCortex, 
                PickListTarget.TympanicMembrane, 
                PickListTarget.ExternalAuditoryCanal, 
                PickListTarget.Conclusion, 
                PickListTarget.ParentRcGuardian, 
                PickListTarget.QualityIndicator, 
                PickListTarget.Clinician, 
                PickListTarget.State, 
                PickListTarget.Sex, 
                PickListTarget.PTA, 
                PickListTarget.Income, 
                PickListTarget.EthnicDescription, 
                PickListTarget.Country
            }.Select(
                pickListTarget => 
                    new Tuple<string, string>(
                        $"{pickListTarget}",
                        PickListService.PickLists.Any(p => p.Target == pickListTarget && p.IsSelected) ? "Yes" : "No")).ToList();

            Tracker.Instance.TrackEvent("IMPORT", "PickLists", string.Empty, properties: trackingProperties);

            await dialogPresenter.ShowDialog(ViewNames.PickListImportResultView,
                new NavigationParameters
                {
                    { PickListImportResultList.NavigationParameterKey, importResultList }
                });
        }

        /// <summary>
        /// Generates the question for the user wheter to import all the selected picklists.
        /// </summary>
        /// <returns>Question string</returns>
        private string GetConfirmMessage() {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(Strings.PickListImport_Caution_Message);
            stringBuilder.AppendLine();

            foreach (PickList picklist in PickListService.PickLists.Where(p => p.IsSelected)) {
                stringBuilder.AppendLine((string) converter.Convert(picklist.Target, typeof(string), null, CultureInfo.InvariantCulture));
            }

            stringBuilder.AppendLine();
            stringBuilder.AppendLine(Strings.Common_Question_Continue);

            return stringBuilder.ToString();
        }


        public override void OnNavigatedFrom(NavigationContext navigationContext) {
            // Resets the directory and the pick-list selection, so returning to the tab starts
            // from an empty state.
            ImportDirectory = null;
            OnPropertyChanged(nameof(ImportDirectory));
            OnPropertyChanged(nameof(IsDirectorySelected));

            PickListService.AreAllSelected = false;
            PickListService.PickLists.Clear();

            base.OnNavigatedFrom(navigationContext);
        }
    }
}
