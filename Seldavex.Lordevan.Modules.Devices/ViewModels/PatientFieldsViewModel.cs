/*
 * Exposes patient fields to a view as a collection view sorted by Field, and supplies the
 * navigation view name.
 */
using System.Linq;
using System.Windows.Data;
using Seldavex.Lordevan.DataModel;
using Seldavex.Lordevan.Utilities;

namespace Seldavex.Lordevan.Modules.Devices.ViewModels
{
    internal class PatientFieldsViewModel : NavigationViewModelBase
    {
        public PatientFieldsViewModel(ListService<PatientField> patientFieldService)
        {
            // ToArray builds the view over a sorted copy, so later additions or removals in the
            // service's items do not appear here.
            PatientFields = new ListCollectionView(patientFieldService.Items.OrderBy(p => p.Field).ToArray());
        }

        protected override string ViewName => ViewNames.PatientFieldsView;

        public ListCollectionView PatientFields { get; }
    }
}
