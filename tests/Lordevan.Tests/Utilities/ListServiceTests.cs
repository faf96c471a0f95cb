/*
 * Tests the list utilities: ListService saving its items after an item changes,
 * DefaultingListService with ListMigrationService adding new defaults and removing obsolete items
 * once, and TrulyObservableCollection forwarding item changes. Saves are delayed, so RestoreWhen
 * polls the stored list until it matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Seldavex.Lordevan.Utilities;
using Xunit;

namespace Lordevan.Tests.Utilities
{
    public class ListServiceTests : TempFolderTests
    {
        private static CodeTextBase Item(string text) => new CodeTextBase { Code = text, Text = text };

        private static string[] Texts(IEnumerable<CodeTextBase> items) => items.Select(i => i.Text).ToArray();

        /// <summary>
        /// Waits for the list service's delayed save.
        /// </summary>
        private static List<CodeTextBase> RestoreWhen(IPersistent<List<CodeTextBase>> persistent, Func<List<CodeTextBase>, bool> condition)
        {
            // Up to 50 tries 100 ms apart, five seconds; a PersistentFailedException counts as not
            // saved yet.
            for (var i = 0; i < 50; i++)
            {
                try
                {
                    var items = persistent.Restore();
                    if (condition(items))
                    {
                        return items;
                    }
                }
                catch (PersistentFailedException)
                {
                }

                Thread.Sleep(100);
            }

            // After the last try the stored list is returned as it is, or its exception surfaces.
            return persistent.Restore();
        }

        [Fact]
        public void ListIsSavedAfterAnItemChanges()
        {
            var persistent = Persistent<List<CodeTextBase>>("list");
            persistent.Store(new List<CodeTextBase> { Item("a") });
            var service = new ListService<CodeTextBase>(persistent);

            // Only an item's property changes; the list itself stays the same.
            service.Items[0].Text = "changed";

            Assert.Equal(new[] { "changed" }, Texts(RestoreWhen(persistent, items => items[0].Text == "changed")));
        }

        [Fact]
        public void MigrationAddsNewDefaultsByTextAndRemovesObsoleteItemsOnlyOnce()
        {
            var persistent = Persistent<List<CodeTextBase>>("list");
            persistent.Store(new List<CodeTextBase> { Item("kept"), Item("obsolete") });
            var information = Persistent<MigrationInformation<CodeTextBase>>("migration");
            // Defaults are out of text order, and kept is already stored.
            var defaults = new List<CodeTextBase> { Item("kept"), Item("z new"), Item("a new") };
            // Builds a new migration on each call over the same information store, so later ones
            // see what the first recorded.
            ListMigrationService<CodeTextBase> Migration() => new ListMigrationService<CodeTextBase>(information, defaults, new List<CodeTextBase> { Item("obsolete") }, CompareStrategy.OrderByText);

            var service = new DefaultingListService<CodeTextBase>(persistent, defaults, Migration());

            // Obsolete is removed and the new defaults follow the existing items in text order, so
            // kept stays first although a new sorts before it.
            Assert.Equal(new[] { "kept", "a new", "z new" }, Texts(service.Items));
            // Confirmed: an item the user deletes later is not added again, nor is a re-added obsolete one removed.
            Assert.Empty(Migration().GetItemsToAdd(new CodeTextBase[0]));
            Assert.Empty(Migration().GetItemsToRemove(new[] { Item("obsolete") }));
        }

        [Fact]
        public void MigrationByCodeRemovesAnObsoleteItemWhoseTextDiffers()
        {
            var persistent = Persistent<List<CodeTextBase>>("list");
            persistent.Store(new List<CodeTextBase> { Item("kept"), new CodeTextBase { Code = "old", Text = "Renamed" } });
            // The obsolete code OLD matches the stored code old, so codes compare without case and
            // the differing text is ignored.
            var migration = new ListMigrationService<CodeTextBase>(Persistent<MigrationInformation<CodeTextBase>>("migration"), null, new List<CodeTextBase> { Item("OLD") }, CompareStrategy.Code);

            var service = new DefaultingListService<CodeTextBase>(persistent, new List<CodeTextBase>(), migration);

            Assert.Equal(new[] { "kept" }, Texts(service.Items));
        }

        [Fact]
        public void CollectionReportsCountAndItemChangesOnlyWhileItemsAreIn()
        {
            var collection = new TrulyObservableCollection<CodeTextBase>();
            var changes = new List<string>();
            ((INotifyPropertyChanged)collection).PropertyChanged += (_, e) => changes.Add(e.PropertyName);
            var added = Item("a");
            var ranged = Item("b");

            // Add reports Count and Item[].
            collection.Add(added);
            // The range add reports no property change, yet its item is watched, as its forwarded
            // Text change shows.
            collection.AddRange(new[] { ranged });
            ranged.Text = "c";
            // Clear reports Count and Item[] and stops forwarding, so the later changes to both
            // items add nothing.
            collection.Clear();
            added.Text = "d";
            ranged.Text = "e";

            Assert.Equal(new[] { "Count", "Item[]", "Text", "Count", "Item[]" }, changes);
        }
    }
}
