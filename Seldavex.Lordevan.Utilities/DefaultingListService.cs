/*
 * A list service whose items are restored from persistent storage, falling back to a given default
 * list when restoring fails. After a successful restore, an optional migration adds and removes
 * items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seldavex.Lordevan.Utilities
{
    public class DefaultingListService<T> : ListService<T> where T : CodeTextBase, new()
    {
        private readonly List<T> defaults;

        public DefaultingListService(IPersistent<List<T>> persistent, List<T> defaultItems)
            : base(persistent)
        {
            try
            {
                // Assigned inside the try and before Restore, so the catch can rebuild the list
                // from the defaults.
                defaults = defaultItems;
                persistent.Restore();
            }
            catch (PersistentFailedException)
            {
                // Only PersistentFailedException triggers the fallback; other exceptions propagate
                // out of the constructor.
                RestoreDefaults();
            }
        }

        public DefaultingListService(IPersistent<List<T>> persistent, List<T> defaultItems, ListMigrationService<T> migrationService)
            : base(persistent)
        {
            try
            {
                defaults = defaultItems;
                persistent.Restore();
                EnsureMigration(migrationService);
            }
            catch (PersistentFailedException)
            {
                RestoreDefaults();
            }
        }

        public void RestoreDefaults()
        {
            var temp = new List<T>(defaults.Count);
            // Builds fresh T instances so later edits to Items don't change the defaults; only
            // Code and Text are copied, and Text goes through its cleaning setter.
            defaults.ForEach(r => temp.Add(new T { Code = r.Code, Text = r.Text }));
            OverWrite(temp);
        }

        private void EnsureMigration(ListMigrationService<T> migrationService)
        {
            // The snapshot is taken before any change, so both migration queries see the restored
            // list rather than a partly migrated one.
            var list = Items.ToArray();
            migrationService.GetItemsToAdd(list).ForEach(item => Items.Add(new T { Code = item.Code, Text = item.Text }));
            // For each item to remove, removes the first list item that migrationService.Exists
            // matches against it.
            migrationService.GetItemsToRemove(list).ForEach(item => Items.Remove(Items.FirstOrDefault(s => migrationService.Exists(new[] { s }, item))));
            // Reached only after both changes succeed.
            migrationService.ConfirmMigration();
        }
    }
}
