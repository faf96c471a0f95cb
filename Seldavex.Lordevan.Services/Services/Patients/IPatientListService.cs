using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.DataModel;

namespace Seldavex.Lordevan.Services.Patients
{
    /// <summary>
    /// The patient list: the overviews loaded so far, page by page, in the order the filtering
    /// sets, and what of them is selected.
    /// </summary>
    public interface IPatientListService : INotifyPropertyChanged
    {
        ObservableCollection<IPatientOverview> PatientOverviews { get; }

        IPatientFiltering Filtering { get; }

        int NumberOfSelectedOverviews { get; }

        bool AreAnySelected { get; }

        /// <summary>
        /// Setting it selects or deselects every loaded overview.
        /// </summary>
        bool AreAllSelected { get; set; }

        /// <summary>
        /// Loads the first page again; the selection is dropped.
        /// </summary>
        Task RefreshAsync();

        /// <summary>
        /// Appends the next page.
        /// </summary>
        Task LoadMoreAsync();

        /// <summary>
        /// Reads the loaded pages again, so changed, new and deleted patients show; the selection
        /// is kept.
        /// </summary>
        Task UpdatePatientsAsync();
    }
}
