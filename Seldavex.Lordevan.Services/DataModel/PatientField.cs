using Seldavex.Lordevan.Enumerations;
using Prism.Mvvm;

namespace Seldavex.Lordevan.DataModel
{
    /// <summary>
    /// A patient field the device asks for: whether it is shown and whether it must be filled.
    /// </summary>
    public class PatientField : BindableBase
    {
        private bool isVisible;
        private bool isMandatory;

        public PatientFieldEnum Field { get; set; }

        public bool IsVisible
        {
            get => isVisible;
            set => SetProperty(ref isVisible, value);
        }

        public bool IsMandatory
        {
            get => isMandatory;
            set => SetProperty(ref isMandatory, value);
        }
    }
}
