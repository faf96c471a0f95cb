/*
 * Lets the user choose which parts of the configuration to export, writes them to a user-chosen
 * .hsim file and records the choices as a tracking event. Three flags cover device settings,
 * patient fields and patient detail fields, and one ConfigurationItem per Configuration value
 * covers the configuration lists, summarised by a tri-state value. Every selection change calls
 * RaiseCanExecuteChanged on ExportCommand, so export stays enabled only while something is
 * selected. Navigating to the view selects everything, and both export and cancel end by invoking
 * RequestClose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Regions;
using Seldavex.Lordevan.Enumerations;
using Seldavex.Lordevan.Modules.Administration.Models;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Services.Export;
using Seldavex.Lordevan.Translations.Properties;
using Seldavex.Lordevan.Utilities;
using IA.Common.CommonTools.CollectionTools;
using DRATELIO.Common.Tracking;
using DRATELIO.Common.Tracking.Wpf;

namespace Seldavex.Lordevan.Modules.Administration.ViewModels
{
    internal class ExportSettingsViewModel : NavigationViewModelBase, IDialogAware
    {
        private bool areDeviceSettingsSelected;
        private bool arePatientFieldsSelected;
        private bool arePatientDetailFieldsSelected;
        /// <summary>
        /// Null means some but not all configuration items are selected, true means all and false
        /// means none; only UpdateAreAllConfigurationListsSelected writes it.
        /// </summary>
        private bool? areAllConfigurationListsSelected;
        private readonly IDialogPresenter dialogPresenter;
        private readonly ConfigurationExportService configurationExportService;

        public TrulyObservableCollection<ConfigurationItem> ConfigurationItems { get; } = new TrulyObservableCollection<ConfigurationItem>();

        public ExportSettingsViewModel(IDialogPresenter dialogPresenter, ConfigurationExportService configurationExportService)
        {
            this.dialogPresenter = dialogPresenter;
            this.configurationExportService = configurationExportService;

            // Enum.GetValues yields the values sorted by their underlying numbers, so the items
            // appear in that order.
            Enum.GetValues(typeof(Configuration)).Cast<Configuration>().ForEach(c => ConfigurationItems.Add(new ConfigurationItem(c)));
            // Each change the collection reports through PropertyChanged recomputes the tri-state
            // summary, so toggling a single item keeps the summary current.
            ConfigurationItems.PropertyChanged += (_, __) => UpdateAreAllConfigurationListsSelected();

            CancelCommand = new DelegateCommand(() =>
            {
                RequestClose.Invoke();
            });

            // The can-execute check runs only when RaiseCanExecuteChanged is called, which is why
            // every selection setter and the summary update call it.
            ExportCommand = DelegateCommand.FromAsyncHandler(Export, () => IsAnythingSelected);
        }

        protected override string ViewName => ViewNames.ExportSettingsView;

        public DelegateCommand ExportCommand { get; }
        public DelegateCommand CancelCommand { get; }
        public NavigationParameters Result { get; }
        public Action RequestClose { get; set; }

        /// <summary>
        /// The setter returns early on an unchanged value, so repeated assignments raise no
        /// notifications; the two setters below follow the same pattern.
        /// </summary>
        public bool AreDeviceSettingsSelected
        {
            get => areDeviceSettingsSelected;

            set
            {
                if (value == areDeviceSettingsSelected)
                {
                    return;
                }

                areDeviceSettingsSelected = value;
                OnPropertyChanged(nameof(AreDeviceSettingsSelected));
                ExportCommand.RaiseCanExecuteChanged();
            }
        }

        public bool ArePatientFieldsSelected
        {
            get => arePatientFieldsSelected;

            set
            {
                if (value == arePatientFieldsSelected)
                {
                    return;
                }

                arePatientFieldsSelected = value;
                OnPropertyChanged(nameof(ArePatientFieldsSelected));
                ExportCommand.RaiseCanExecuteChanged();
            }
        }

        public bool ArePatientDetailFieldsSelected
        {
            get => arePatientDetailFieldsSelected;

            set
            {
                if (value == arePatientDetailFieldsSelected)
                {
                    return;
                }

                arePatientDetailFieldsSelected = value;
                OnPropertyChanged(nameof(ArePatientDetailFieldsSelected));
                ExportCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The setter never stores the value directly: it applies it to the items and the getter
        /// then reports the recomputed state. With three items and one selected, the getter returns
        /// null; setting true selects all three and the getter then returns true.
        /// </summary>
        public bool? AreAllConfigurationListsSelected
        {
            get => areAllConfigurationListsSelected;

            set
            {
                SelectAllConfigurationLists(value);
            }
        }

        /// <summary>
        /// A null summary counts as a selection, because some item is selected then; export is
        /// disabled only when all three flags are false and no item is selected.
        /// </summary>
        public bool IsAnythingSelected =>
            AreDeviceSettingsSelected
            || ArePatientFieldsSelected
            || ArePatientDetailFieldsSelected
            || AreAllConfigurationListsSelected != false;

        private async Task Export()
        {
            var fileFormatFilter = FileFormatProvider.GetFileFormatFilter(FileFormat.HSIM, false);

            var filterIndex = 0;
            // The save dialog suggests the .hsim extension and a name taken from
            // Strings.SegmentTypeConfiguration, and it opens in the user's personal folder.
            var fileName = dialogPresenter.ShowSaveFileDialog(".hsim",
                Strings.SegmentTypeConfiguration, fileFormatFilter, ref filterIndex, false, true,
                Environment.GetFolderPath(Environment.SpecialFolder.Personal));

            // A null or empty file name skips both the export and the tracking, but the dialog
            // still closes below.
            if (!string.IsNullOrEmpty(fileName))
            {
                // The export runs on a thread-pool task, and the flags and selected items are read
                // when that task runs.
                await Task.Run(() => configurationExportService.Export(fileName,
                    AreDeviceSettingsSelected, ArePatientFieldsSelected, ArePatientDetailFieldsSelected,
                    ConfigurationItems.Where(c => c.IsSelected).Select(c => c.Configuration).ToArray()));

                // Every option is tracked as Yes or No, including unselected ones: three fixed
                // entries followed by one entry per Configuration value, named by the value's enum
                // name.
                var results = new List<Tuple<string, string>>
                {
                    new Tuple<string, string>("DeviceSettings", AreDeviceSettingsSelected ? "Yes" : "No"),
                    new Tuple<string, string>("PatientFields", ArePatientFieldsSelected ? "Yes" : "No"),
                    new Tuple<string, string>("PatientDetailFields", ArePatientDetailFieldsSelected ? "Yes" : "No")
                };
                results.AddRange(ConfigurationItems.Select(configurationItem => new Tuple<string, string>(string.Format("{0}", configurationItem.Configuration), configurationItem.IsSelected ? "Yes" : "No")));
                Tracker.Instance.TrackEvent("EXPORT", "Configuration", string.Empty, properties: results);
            }
            RequestClose.Invoke();
        }

        private void SelectAllConfigurationLists(bool? select)
        {
            // A null request changes nothing, so the summary keeps its current value.
            if (!select.HasValue)
                return;
            foreach (var c in ConfigurationItems)
            {
                c.IsSelected = select.Value;
            }
            // Recomputing here fires the summary and command notifications after all items have
            // been set.
            UpdateAreAllConfigurationListsSelected();
        }

        private void UpdateAreAllConfigurationListsSelected()
        {
            // Starts as null (mixed) and is replaced only when all items agree; an empty
            // collection satisfies the first All check and yields false.
            areAllConfigurationListsSelected = null;
            if (ConfigurationItems.All(c => !c.IsSelected))
            {
                areAllConfigurationListsSelected = false;
            }
            else if (ConfigurationItems.All(c => c.IsSelected))
            {
                areAllConfigurationListsSelected = true;
            }
            OnPropertyChanged(nameof(AreAllConfigurationListsSelected));
            ExportCommand.RaiseCanExecuteChanged();
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // Each navigation resets every selection to true.
            AreDeviceSettingsSelected = true;
            ArePatientFieldsSelected = true;
            ArePatientDetailFieldsSelected = true;
            AreAllConfigurationListsSelected = true;
        }
    }
}
