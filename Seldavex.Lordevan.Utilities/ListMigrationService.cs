/*
 * Tracks which default items have already been offered for adding and which removable items have
 * already been offered for removal, so each is offered only once. The constructor restores the
 * stored MigrationInformation, removes duplicates from it and only then subscribes to its
 * PropertyChanged, so from then on any change to either collection stores the whole record.
 * Callers query GetItemsToAdd and GetItemsToRemove against the current list, apply the result,
 * then call ConfirmMigration so later queries skip those items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using log4net;
using log4net.Core;
using DRATELIO.Common.Tracking.Wpf;

namespace Seldavex.Lordevan.Utilities {
    public class ListMigrationService<T> where T : CodeTextBase, new() {

        private readonly IPersistent<MigrationInformation<T>> persistent;

        private readonly List<T> defaults;

        private readonly List<T> removables;

        private readonly CompareStrategy compareStrategy;

        private readonly MigrationInformation<T> information;

        private readonly ILog log = LogManager.GetLogger($" Seldavex.Lordevan.Utilities.ListMigrationService<{typeof(T)}>");

        public ListMigrationService(IPersistent<MigrationInformation<T>> persistent, List<T> defaults, List<T> removables, CompareStrategy compareStrategy) {
            this.persistent = persistent;
            this.defaults = defaults ?? new List<T>();
            this.removables = removables ?? new List<T>();
            this.compareStrategy = compareStrategy;

            try {
                // Only a PersistentFailedException falls back to a fresh, empty record; any other
                // exception from Restore escapes the constructor.
                information = persistent.Restore();
                EnsureCleanInformation();
            }
            catch (PersistentFailedException) {
                information = new MigrationInformation<T>();
            }

            information.PropertyChanged += OnInformationChanged;
        }

        public List<T> GetItemsToAdd(T[] currentItems) {
            var result = new List<T>();

            foreach (var item in defaults) {
                // Example: with defaults A and B, A already recorded as added and an empty current
                // list, only B is returned.
                if (!Exists(information.AddedItems, item) && !Exists(currentItems, item)) {
                    result.Add(item);
                }
            }

            // Only OrderByText sorts the result by Text; the other strategies keep the order of
            // defaults.
            return compareStrategy == CompareStrategy.OrderByText ? result.OrderBy(item => item.Text).ToList() : result;
        }

        public List<T> GetItemsToRemove(T[] currentItems) {
            var result = new List<T>();

            foreach (var item in removables) {
                // A removable is returned only if it is not yet recorded as removed and is still
                // in the current list.
                if (!Exists(information.RemovedItems, item) && Exists(currentItems, item)) {
                    result.Add(item);
                }
            }

            return result;
        }

        public void ConfirmMigration() {
            // Records every default and removable, not just those returned, so items the user
            // already had are also never offered again.
            defaults.ForEach(item => information.AddedItems.AddIfNotExists(item));
            removables.ForEach(item => information.RemovedItems.AddIfNotExists(item));
        }

        private void PersistInformation() {
            try {
                persistent.Store(information);
            }
            catch (PersistentFailedException ec) {
                Tracker.Instance.TrackException(ec);
                log.Error(ec);
            }
        }

        private void OnInformationChanged(object _, PropertyChangedEventArgs __) => PersistInformation();

        /// <summary>
        /// Every strategy compares case-insensitively with the invariant culture, and an empty
        /// collection yields false.
        /// </summary>
        internal bool Exists(IEnumerable<T> collection, T item) {
            switch (compareStrategy) {
                case CompareStrategy.Code:
                    return collection.Any(s => s.Code.Equals(item.Code, StringComparison.InvariantCultureIgnoreCase));
                case CompareStrategy.Text:
                case CompareStrategy.OrderByText:
                    return collection.Any(s => s.Text.Equals(item.Text, StringComparison.InvariantCultureIgnoreCase));
                case CompareStrategy.CodeAndText:
                    return collection.Any(s =>
                        s.Code.Equals(item.Code, StringComparison.InvariantCultureIgnoreCase) &&
                        s.Text.Equals(item.Text, StringComparison.InvariantCultureIgnoreCase));
                default:
                    throw new ArgumentOutOfRangeException($"Unknown compare strategy: '{compareStrategy}'");
            }
        }

        private void EnsureCleanInformation() {
            var onAddCount = information.AddedItems.Count;
            // Distinct uses T's own equality rather than the CompareStrategy, and a collection is
            // rewritten only when duplicates were actually dropped.
            var preAddArray = information.AddedItems.Distinct().ToArray();

            var onRemoveCount = information.RemovedItems.Count;
            var preRemoveArray = information.RemovedItems.Distinct().ToArray();

            bool infoChanged = false;

            if (onAddCount != preAddArray.Length) {
                information.AddedItems.Clear();
                information.AddedItems.AddRange(preAddArray);
                infoChanged = true;
            }

            if (onRemoveCount != preRemoveArray.Length) {
                information.RemovedItems.Clear();
                information.RemovedItems.AddRange(preRemoveArray);
                infoChanged = true;
            }

            if (infoChanged)
                PersistInformation();
        }
    }
}
