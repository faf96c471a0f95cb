/*
 * Runs a dialog in which the user chooses which file formats are visible. On navigation it copies
 * each provider item into an editable FileFormatOption. Save writes the flags back to the provider
 * only if at least one format stays visible, then closes. Cancel closes without writing, so the
 * provider stays as it was.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Seldavex.Lordevan.Modules.Dialog;
using Seldavex.Lordevan.Utilities;
using Prism.Commands;
using Prism.Regions;

namespace Seldavex.Lordevan.Modules.Administration.ViewModels
{
    internal class ConfigureFileFormatsViewModel : NavigationViewModelBase, IDialogAware
    {
        private readonly FileFormatProvider fileFormatProvider;

        private string errorMessage;

        public ObservableCollection<FileFormatOption> FileFormatOptions { get; } = new ObservableCollection<FileFormatOption>();

        public ConfigureFileFormatsViewModel(FileFormatProvider fileFormatProvider)
        {
            this.fileFormatProvider = fileFormatProvider;
            CancelCommand = new DelegateCommand(() => RequestClose.Invoke());
            SaveCommand = new DelegateCommand(SaveChanges);
        }

        protected override string ViewName => ViewNames.ConfigureFileFormatsView;

        public NavigationParameters Result { get; }
        public Action RequestClose { get; set; }
        public DelegateCommand CancelCommand { get; }
        public DelegateCommand SaveCommand { get; }

        public string ErrorMessage
        {
            get => errorMessage;
            set
            {
                if (value == errorMessage)
                {
                    return;
                }

                errorMessage = value;
                OnPropertyChanged();
            }
        }

        private void SaveChanges()
        {
            ErrorMessage = string.Empty;
            // If every format is hidden, the error is shown, nothing is written and the dialog
            // stays open.
            if (!FileFormatOptions.Any(f => f.IsVisible))
            {
                ErrorMessage = "At least one file format must be selected.";
                return;
            }

            foreach (var option in FileFormatOptions)
            {
                // Matched by Format; each option was built from a provider item, so a match exists
                // as long as the provider's items did not change in between.
                fileFormatProvider.Items.First(f => f.Format == option.Format).IsVisible = option.IsVisible;
            }

            RequestClose?.Invoke();
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            ErrorMessage = string.Empty;

            // Rebuilt on every navigation, so edits left unsaved from an earlier opening are
            // discarded.
            FileFormatOptions.Clear();
            FileFormatOptions.AddRange(fileFormatProvider.Items.Select(f => new FileFormatOption(f.Format, f.IsVisible)));
            OnPropertyChanged(nameof(FileFormatOptions));
        }
    }
}
