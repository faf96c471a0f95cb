using System;
using System.ComponentModel;

namespace Seldavex.Lordevan.Utilities {
    /// <summary>
    /// Falls back to new T() when nothing can be restored.
    /// </summary>
    public class PersistentObject<T> where T : INotifyPropertyChanged, new() {
        private readonly IPersistent<T> persistent;

        public PersistentObject(IPersistent<T> persistent) {
            this.persistent = persistent;
            try {
                Object = persistent.Restore();
            }
            catch (PersistentFailedException) {
                Object = new T();
            }

            // Subscribed after loading, so restoring triggers no store. Each later property change
            // writes the whole object back.
            Object.PropertyChanged += (sender, args) => Persist();
        }

        public T Object { get; }

        private void Persist() {
            try {
                persistent.Store(Object);
            }
            catch (PersistentFailedException) {
                // no logging possible, at this time the data is loaded 
                // to early and the log system not initialized
            }
        }
    }
}
