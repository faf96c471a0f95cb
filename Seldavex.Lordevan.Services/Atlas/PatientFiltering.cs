using System.ComponentModel;
using Prism.Mvvm;
using Seldavex.Lordevan.Enumerations;

namespace Seldavex.Lordevan.Atlas
{
    public interface IPatientFiltering : INotifyPropertyChanged
    {
        SortProperty SortProperty { get; set; }
    }

    /// <summary>
    /// How the patient list is ordered; a change is announced so the list can be read again.
    /// </summary>
    public class PatientFiltering : BindableBase, IPatientFiltering
    {
        private SortProperty sortProperty;

        public SortProperty SortProperty
        {
            get => sortProperty;
            set => SetProperty(ref sortProperty, value);
        }
    }
}
