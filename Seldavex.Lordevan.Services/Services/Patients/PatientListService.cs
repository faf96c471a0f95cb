/*
 * Keeps a paged, selectable list of patient overviews for binding, read on a worker thread through
 * the patient query and sorted by the filtering's sort property. A handler on the collection
 * subscribes to each overview's property changes, so toggling IsSelected on any row raises the
 * three selection properties. RefreshAsync starts over at one page and LoadMoreAsync appends the
 * next page after the rows shown. UpdatePatientsAsync re-reads as many rows as are shown and keeps
 * the selection by ID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Prism.Mvvm;
using Seldavex.Lordevan.Atlas;
using Seldavex.Lordevan.Atlas.Sql;
using Seldavex.Lordevan.DataModel;

namespace Seldavex.Lordevan.Services.Patients
{
    public class PatientListService : BindableBase, IPatientListService
    {
        /// <summary>
        /// Rows per read: with 120 rows shown, LoadMoreAsync asks for the 50 rows that follow them.
        /// </summary>
        public const int PageSize = 50;

        private readonly IPatientQuery patientQuery;

        public PatientListService(IPatientQuery patientQuery, IPatientFiltering filtering)
        {
            this.patientQuery = patientQuery;
            Filtering = filtering;
            // Any change of a filtering property re-reads the list, keeping the number of rows
            // shown and the selection.
            Filtering.PropertyChanged += async (sender, args) => await UpdatePatientsAsync();
            PatientOverviews.CollectionChanged += OnPatientOverviewsChanged;
        }

        public ObservableCollection<IPatientOverview> PatientOverviews { get; } = new ObservableCollection<IPatientOverview>();

        public IPatientFiltering Filtering { get; }

        public int NumberOfSelectedOverviews => PatientOverviews.Count(overview => overview.IsSelected);

        public bool AreAnySelected => PatientOverviews.Any(overview => overview.IsSelected);

        public bool AreAllSelected
        {
            // An empty list counts as not all selected, so a select-all box stays unchecked when
            // there are no rows.
            get => PatientOverviews.Any() && PatientOverviews.All(overview => overview.IsSelected);
            set
            {
                // Where an overview gives a change notice, it reaches OnOverviewPropertyChanged,
                // so the selection properties are raised once per row.
                foreach (var overview in PatientOverviews)
                {
                    overview.IsSelected = value;
                }
            }
        }

        public async Task RefreshAsync()
        {
            Replace(await Query(0, PageSize), new HashSet<int>());
        }

        public async Task LoadMoreAsync()
        {
            foreach (var overview in await Query(PatientOverviews.Count, PageSize))
            {
                PatientOverviews.Add(overview);
            }
        }

        public async Task UpdatePatientsAsync()
        {
            var selectedIds = new HashSet<int>(PatientOverviews.Where(overview => overview.IsSelected).Select(overview => overview.Id));
            // At least one page is read: 20 shown rows get 50 back, while 120 shown rows are read
            // again as 120. The selected IDs are then set on the new objects.
            Replace(await Query(0, Math.Max(PatientOverviews.Count, PageSize)), selectedIds);
        }

        private Task<List<IPatientOverview>> Query(int skip, int take)
        {
            // Read on the calling thread before the worker starts.
            var sortProperty = Filtering.SortProperty;
            return Task.Run(() => patientQuery.Query(sortProperty, skip, take));
        }

        private void Replace(IEnumerable<IPatientOverview> overviews, HashSet<int> selectedIds)
        {
            // Clear reports no old items, so the handlers are taken off here.
            foreach (var overview in PatientOverviews.OfType<INotifyPropertyChanged>())
            {
                overview.PropertyChanged -= OnOverviewPropertyChanged;
            }

            PatientOverviews.Clear();
            foreach (var overview in overviews)
            {
                // Selection is set before Add subscribes the handler, so no notice is raised per
                // row; one OnSelectionChanged follows the loop.
                overview.IsSelected = selectedIds.Contains(overview.Id);
                PatientOverviews.Add(overview);
            }

            OnSelectionChanged();
        }

        private void OnPatientOverviewsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // NewItems and OldItems are null for some actions, such as the Reset that Clear
            // raises, and the empty fallback skips them.
            foreach (var overview in args.NewItems?.OfType<INotifyPropertyChanged>() ?? Enumerable.Empty<INotifyPropertyChanged>())
            {
                overview.PropertyChanged += OnOverviewPropertyChanged;
            }

            foreach (var overview in args.OldItems?.OfType<INotifyPropertyChanged>() ?? Enumerable.Empty<INotifyPropertyChanged>())
            {
                overview.PropertyChanged -= OnOverviewPropertyChanged;
            }
        }

        private void OnOverviewPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IPatientOverview.IsSelected))
            {
                OnSelectionChanged();
            }
        }

        private void OnSelectionChanged()
        {
            RaisePropertyChanged(nameof(NumberOfSelectedOverviews));
            RaisePropertyChanged(nameof(AreAnySelected));
            RaisePropertyChanged(nameof(AreAllSelected));
        }
    }
}
