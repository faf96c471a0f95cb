/*
 * Keeps an observable list in step with a persistent store. The constructor restores the stored
 * items, or starts empty when restoring fails. Each collection or property change restarts a 250
 * ms one-shot timer, and when it expires a snapshot of the whole list is stored, so a burst of
 * edits leads to one store 250 ms after the last edit. OverWrite replaces the contents and stores
 * them at once instead of waiting for the timer.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using log4net;
using log4net.Core;
using DRATELIO.Common.Tracking.Wpf;

namespace Seldavex.Lordevan.Utilities {
    public class ListService<T> where T : INotifyPropertyChanged {

        private readonly IPersistent<List<T>> persistent;

        private readonly Timer updateDelayTimer = new Timer(250);

        private readonly ILog log = LogManager.GetLogger($" Seldavex.Lordevan.Utilities.ListService<{typeof(T)}>");

        public ListService(IPersistent<List<T>> persistent) {
            this.persistent = persistent;

            try {
                Items = new TrulyObservableCollection<T>(persistent.Restore());
            }
            catch (PersistentFailedException) {
                Items = new TrulyObservableCollection<T>();
            }

            Initialize();
        }

        public ObservableCollection<T> Items { get; }

        private void Initialize() {
            ((INotifyPropertyChanged)Items).PropertyChanged += ItemsOnPropertyChanged;
            Items.CollectionChanged += ItemsOnCollectionChanged;

            // One-shot, so the timer fires once per restart rather than repeatedly; its Elapsed
            // handler runs on a thread-pool thread.
            updateDelayTimer.AutoReset = false;
            updateDelayTimer.Elapsed += (sender, args) => Persist();
        }

        public void OverWrite(List<T> items) {
            // Stopping first cancels a pending delayed store that would otherwise write the old
            // snapshot over the new items. The handlers are detached while refilling, so Clear and
            // Add schedule no further store. A failing Store here is not caught.
            updateDelayTimer.Stop();
            persistent.Store(items);
            ((INotifyPropertyChanged)Items).PropertyChanged -= ItemsOnPropertyChanged;
            Items.CollectionChanged -= ItemsOnCollectionChanged;
            Items.Clear();
            foreach (var item in items) {
                Items.Add(item);
            }
            ((INotifyPropertyChanged)Items).PropertyChanged += ItemsOnPropertyChanged;
            Items.CollectionChanged += ItemsOnCollectionChanged;
        }

        private void Persist() {
            try {
                persistent.Store(Items.ToList());
            }
            catch (PersistentFailedException ec) {
                Tracker.Instance.TrackException(ec);
                log.Error(ec);
            }
        }

        void ItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            updateDelayTimer.Stop();
            updateDelayTimer.Start();
        }

        void ItemsOnPropertyChanged(object sender, PropertyChangedEventArgs e) {
            updateDelayTimer.Stop();
            updateDelayTimer.Start();
        }
    }
}
