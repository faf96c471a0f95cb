/*
 * Holds the records of added and removed items and relays each change in either collection as
 * PropertyChanged on the owner, so a single subscriber can store the whole record.
 */
using System.Collections.ObjectModel;

namespace Seldavex.Lordevan.Utilities {
    public class MigrationInformation<T> : ViewModelBase where T : CodeTextBase, new() {

        public ObservableCollection<T> AddedItems { get; } = new ObservableCollection<T>();

        public ObservableCollection<T> RemovedItems { get; } = new ObservableCollection<T>();

        public MigrationInformation() {
            AddedItems.CollectionChanged += (_, __) => OnPropertyChanged(nameof(AddedItems));
            RemovedItems.CollectionChanged += (_, __) => OnPropertyChanged(nameof(RemovedItems));
        }
    }
}
