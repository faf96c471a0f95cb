/*
 * Drives the dialog that imports a configuration file, given its name through the "FileName"
 * navigation parameter. OnNavigatedTo passes the name to ReadSettingsFileContents, which records
 * the sections the file contains, pre-checks each of them and loads one ConfigurationItem per
 * included configuration. Checking or unchecking any item reaches
 * UpdateAreAllConfigurationListsSelected through the collection's PropertyChanged, which
 * recomputes the tri-state "all lists" value and re-evaluates ImportCommand. Import runs the
 * service on a background thread, sends a tracking event, stores the outcome in Result and closes
 * the dialog. RequestClose has to be assigned before navigation, because OnNavigatedTo and Import
 * call it directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Administration.Models;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Services.Import;
using Seldavex.Lordevan.Utilities;
using IA.Common.CommonTools.CollectionTools;
using DRATELIO.Common.Tracking.Wpf;
using Prism.Commands;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Administration.ViewModels {
    internal class ImportSettingsViewModel : NavigationViewModelBase, IDialogAware {
        /// <summary>
        /// Each section has an Included flag, which comes only from the file content, and a
        /// Selected flag, which is the user's choice and starts equal to Included.
        /// </summary>
        private bool areDeviceSettingsIncluded;
        private bool areDeviceSettingsSelected;
        private bool arePatientFieldsIncluded;
        private bool arePatientFieldsSelected;
        private bool arePatientDetailFieldsIncluded;
        private bool arePatientDetailFieldsSelected;
        /// <summary>
        /// Tri-state summary of the per-item checkboxes: true when all are checked, false when none
        /// are, null when mixed. Only UpdateAreAllConfigurationListsSelected writes it.
        /// </summary>
        private bool? areAllConfigurationListsSelected;
        private readonly ConfigurationImportService configurationImportService;

        /// <summary>
        /// The constructor subscribes to this collection's PropertyChanged so that the summary
        /// selection state is recomputed whenever the collection reports a change.
        /// </summary>
        public TrulyObservableCollection<ConfigurationItem> ConfigurationItems { get; } = new TrulyObservableCollection<ConfigurationItem>();

        /// <summary>
        /// Constructor for the <see cref="ImportSettingsViewModel" />.
        /// </summary>
        /// <param name="configurationImportService">Configuration import service.</param>
        public ImportSettingsViewModel(ConfigurationImportService configurationImportService) {
            this.configurationImportService = configurationImportService;

            // Keeps the "all lists" checkbox and the Import button's enabled state in step with
            // changes to individual items.
            ConfigurationItems.PropertyChanged += (_, __) => UpdateAreAllConfigurationListsSelected();

            CancelCommand = new DelegateCommand(() => RequestClose());
            // Can-execute depends on IsAnythingSelected, so every setter that feeds that value has
            // to call RaiseCanExecuteChanged, or the button keeps its old state.
            ImportCommand = DelegateCommand.FromAsyncHandler(Import, () => IsAnythingSelected);
        }

        protected override string ViewName => ViewNames.ImportSettingsView;
        public NavigationParameters Result { get; private set; }
        public DelegateCommand CancelCommand { get; }
        public DelegateCommand ImportCommand { get; }
        public Action RequestClose { get; set; }
        public string FileName { get; private set; }

        public bool AreDeviceSettingsIncluded {
            get => areDeviceSettingsIncluded;
            set {
                if (value == areDeviceSettingsIncluded) {
                    return;
                }

                areDeviceSettingsIncluded = value;
                OnPropertyChanged(nameof(AreDeviceSettingsIncluded));
            }
        }

        /// <summary>
        /// Only the Selected flags re-evaluate ImportCommand, because the Included flags are not
        /// part of IsAnythingSelected.
        /// </summary>
        public bool AreDeviceSettingsSelected {
            get => areDeviceSettingsSelected;
            set {
                if (value == areDeviceSettingsSelected) {
                    return;
                }

                areDeviceSettingsSelected = value;
                OnPropertyChanged(nameof(AreDeviceSettingsSelected));
                ImportCommand.RaiseCanExecuteChanged();
            }
        }

        public bool ArePatientFieldsIncluded {
            get => arePatientFieldsIncluded;
            set {
                if (value == arePatientFieldsIncluded) {
                    return;
                }

                arePatientFieldsIncluded = value;
                OnPropertyChanged(nameof(ArePatientFieldsIncluded));
            }
        }

        public bool ArePatientFieldsSelected {
            get => arePatientFieldsSelected;
            set {
                if (value == arePatientFieldsSelected) {
                    return;
                }

                arePatientFieldsSelected = value;
                OnPropertyChanged(nameof(ArePatientFieldsSelected));
                ImportCommand.RaiseCanExecuteChanged();
            }
        }

        public bool ArePatientDetailFieldsIncluded {
            get => arePatientDetailFieldsIncluded;
            set {
                if (value == arePatientDetailFieldsIncluded) {
                    return;
                }

                arePatientDetailFieldsIncluded = value;
                OnPropertyChanged(nameof(ArePatientDetailFieldsIncluded));
            }
        }

        public bool ArePatientDetailFieldsSelected {
            get => arePatientDetailFieldsSelected;
            set {
                if (value == arePatientDetailFieldsSelected) {
                    return;
                }

                arePatientDetailFieldsSelected = value;
                OnPropertyChanged(nameof(ArePatientDetailFieldsSelected));
                ImportCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Computed on every read, so ReadSettingsFileContents raises its change notification by
        /// hand after it fills the collection.
        /// </summary>
        public bool AreConfigurationItemsAvailable => ConfigurationItems.Any();

        /// <summary>
        /// The setter stores nothing itself. It pushes the value to every item and then recomputes
        /// the field, so a read afterwards reflects the actual item state. A null value is ignored.
        /// </summary>
        public bool? AreAllConfigurationListsSelected {
            get => areAllConfigurationListsSelected;
            set => SelectAllConfigurationLists(value);
        }

        /// <summary>
        /// Mixed selection (null) counts as something selected because of the != false test. For
        /// example, 1 of 3 items checked gives null, and Import is enabled. An empty list gives
        /// false.
        /// </summary>
        public bool IsAnythingSelected => AreDeviceSettingsSelected
                                          || ArePatientFieldsSelected
                                          || ArePatientDetailFieldsSelected
                                          || AreAllConfigurationListsSelected != false;

        /// <summary>
        /// Async.
        /// Imports the selected data.
        /// </summary>
        private async Task Import() {
            // Only items with IsSelected set contribute their Configuration, in collection order.
            // The whole argument list is evaluated inside the Task.Run lambda.
            var result = await Task.Run(() => configurationImportService.Import(
                FileName,
                AreDeviceSettingsSelected,
                ArePatientFieldsSelected,
                ArePatientDetailFieldsSelected,
                ConfigurationItems.Where(c => c.IsSelected)
                                  .Select(c => c.Configuration)
                                  .ToArray()));

            // The tracking data holds Yes/No for the three fixed sections, then one entry for
            // every listed configuration, selected or not, keyed by its string form.
            var trackingProperties = new List<Tuple<string, string>> {
                new Tuple<string, string>("DeviceSettings", AreDeviceSettingsSelected ? "Yes" : "No"),
                new Tuple<string, string>("PatientFields", ArePatientFieldsSelected ? "Yes" : "No"),
                new Tuple<string, string>("PatientDetailFields", ArePatientDetailFieldsSelected ? "Yes" : "No")
            };
            
            trackingProperties.AddRange(ConfigurationItems.Select(configurationItem =>
                                                                      new Tuple<string, string>(
                                                                          $"{configurationItem.Configuration}",
                                                                          configurationItem.IsSelected ? "Yes" : "No")));

            Tracker.Instance.TrackEvent("IMPORT", "Configuration", string.Empty, properties: trackingProperties);
            // ImportViewModel checks this key to decide whether to show the result view.
            Result = new NavigationParameters {
                {ConfigurationImportResult.NavigationParameterKey, result}
            };
            // Reached only when the service call returns. If it throws, the await rethrows, Result
            // stays unset and the dialog stays open.
            RequestClose();
        }

        /// <summary>
        ///     Reads the settings from the given settings file.
        /// </summary>
        /// <param name="fileName">Name of the settings file.</param>
        private void ReadSettingsFileContents(string fileName) {
            // Cleared first, so that reading a second file does not mix its items with those of
            // the earlier one.
            ConfigurationItems.Clear();

            ConfigurationImportContent content = ConfigurationImportService.GetConfigurationFileContent(fileName);

            AreDeviceSettingsIncluded = content.AreDeviceSettingsIncluded;
            // Each Selected flag is copied after its Included flag is set. Sections present in the
            // file start checked, and absent ones start unchecked.
            AreDeviceSettingsSelected = AreDeviceSettingsIncluded;

            ArePatientFieldsIncluded = content.ArePatientFieldsIncluded;
            ArePatientFieldsSelected = ArePatientFieldsIncluded;

            ArePatientDetailFieldsIncluded = content.ArePatientDetailFieldsIncluded;
            ArePatientDetailFieldsSelected = ArePatientDetailFieldsIncluded;

            // Adds one item per included configuration, in the order the content lists them.
            content.IncludedConfigurations.ForEach(configuration => ConfigurationItems.Add(new ConfigurationItem(configuration)));

            OnPropertyChanged(nameof(AreConfigurationItemsAvailable));
            // Goes through SelectAllConfigurationLists, so every item gets checked and the summary
            // becomes true. If the file holds no configurations, the summary becomes false,
            // because no item is selected.
            AreAllConfigurationListsSelected = true;
        }

        /// <summary>
        /// Selecting all the configurations.
        /// </summary>
        /// <param name="select">true for select, false for unselect</param>
        private void SelectAllConfigurationLists(bool? select) {
            // A null request leaves the items and the field unchanged and raises no notification.
            if (!select.HasValue) {
                return;
            }

            foreach (var configItem in ConfigurationItems) {
                configItem.IsSelected = select.Value;
            }

            // The explicit update sets the summary correctly even when the list is empty and no
            // item reported a change.
            UpdateAreAllConfigurationListsSelected();
        }

        /// <summary>
        /// Updates the AreAllConfigurationListsSelected.
        /// </summary>
        private void UpdateAreAllConfigurationListsSelected() {
            // Starts as null (mixed) and is replaced only when no item or every item is selected.
            // For example, [checked, unchecked] passes Any but fails All, so it stays null. An
            // empty list fails Any and gives false.
            areAllConfigurationListsSelected = null;

            if (!ConfigurationItems.Any(c => c.IsSelected)) {
                areAllConfigurationListsSelected = false;
            } else if (ConfigurationItems.All(c => c.IsSelected)) {
                areAllConfigurationListsSelected = true;
            }

            OnPropertyChanged(nameof(AreAllConfigurationListsSelected));
            ImportCommand.RaiseCanExecuteChanged();
        }

        public override void OnNavigatedTo(NavigationContext navigationContext) {
            base.OnNavigatedTo(navigationContext);

            // The `as` cast yields null for a missing or non-string parameter. Null and empty both
            // close the dialog without reading a file.
            FileName = navigationContext.Parameters["FileName"] as string;

            if (string.IsNullOrEmpty(FileName)) {
                RequestClose();
                return;
            }

            ReadSettingsFileContents(FileName);
        }
    }
}
