using Seldavex.Lordevan.Enumerations;
using Prism.Mvvm;

namespace Seldavex.Lordevan.DataModel
{
    /// <summary>
    /// A field of the patient details screen: whether it is shown, whether it must be filled and
    /// what value a new patient starts with.
    /// </summary>
    public class PatientDetailField : BindableBase
    {
        private bool isVisible;
        private bool isMandatory;
        private PatientDetailFieldDefaultValueFlags defaultValueStrategy;

        public PatientDetailFieldEnum Field { get; set; }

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

        public PatientDetailFieldDefaultValueFlags DefaultValueStrategy
        {
            get => defaultValueStrategy;
            set => SetProperty(ref defaultValueStrategy, value);
        }
    }
}
