using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Utilities
{
    /// <summary>
    /// Whether an export file format is offered; stored as a list in the settings.
    /// </summary>
    public class FileFormatOption : ViewModelBase
    {
        private bool isVisible;

        public FileFormatOption()
        {
        }

        public FileFormatOption(FileFormat format, bool isVisible)
        {
            Format = format;
            this.isVisible = isVisible;
        }

        public FileFormat Format { get; set; }

        public bool IsVisible
        {
            get => isVisible;
            set
            {
                if (value == isVisible)
                {
                    return;
                }

                isVisible = value;
                OnPropertyChanged();
            }
        }
    }
}
