/*
 * Small collection helpers: in-place sorting of an ObservableCollection, first-match lookups with
 * an explicit fallback, a non-generic emptiness test, removal by predicate from a linked list, and
 * add-if-missing helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Seldavex.Lordevan.Utilities
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Reorders the existing collection with Move calls rather than replacing it, so bindings
        /// see moves; each step looks up the item's current index with a linear search.
        /// </summary>
        public static void Sort<T>(this ObservableCollection<T> collection, Comparison<T> comparison)
        {
            var sortableList = new List<T>(collection);
            sortableList.Sort(comparison);

            for (int i = 0; i < sortableList.Count; i++)
            {
                // After step i, positions 0 to i hold the first i+1 sorted items.
                collection.Move(collection.IndexOf(sortableList[i]), i);
            }
        }

        public static T FirstOrFallback<T>(this T[] list, Func<T, bool> predicate, T fallback)
        {
            // Unlike FirstOrDefault, the caller chooses the no-match result, which matters for
            // value types whose default is a valid value; the predicate runs over the matching
            // prefix twice.
            return list.Any(predicate) ? list.First(predicate) : fallback;
        }

        public static KeyValuePair<TKey, TValue> FirstOrFallback<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Func<KeyValuePair<TKey, TValue>, bool> predicate, KeyValuePair<TKey, TValue> fallback)
        {
            return dictionary.Any(predicate) ? dictionary.First(predicate) : fallback;
        }

        /// <summary>
        /// True when the sequence yields at least one element; only the first MoveNext is
        /// performed.
        /// </summary>
        public static bool Any(this IEnumerable collection)
        {
            return collection.GetEnumerator().MoveNext();
        }

        /// <summary>
        /// Removes all the elements that match the conditions defined by the specified predicate.
        /// </summary>
        /// <typeparam name="T">An item within the collection.</typeparam>
        /// <param name="list">The collection to be inspected.</param>
        /// <param name="match">The predicate to check conditions of each element against.</param>
        public static void RemoveAll<T>(this LinkedList<T> list, Predicate<T> match)
        {
            list = list ?? throw new ArgumentNullException(nameof(list));
            match = match ?? throw new ArgumentNullException(nameof(match));
            for (LinkedListNode<T> current = list.First, next; current != null; current = next)
            {
                // Read before removal, because Remove detaches the node and its Next then returns
                // null, which would end the loop early.
                next = current.Next;

                if (match(current.Value))
                {
                    list.Remove(current);
                }
            }
        }

        public static void AddIfNotExists<T>(this Collection<T> collection, T item)
        {
            // Uses Contains, so duplicates are judged by the item's Equals.
            if (!collection.Contains(item))
            {
                collection.Add(item);
            }
        }

        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            // Each Add raises its own change notification, one per item.
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        public static void EnsureEmptyValue(this List<string> list)
        {
            // Appends the empty string at the end, only if it isn't already present.
            if (!list.Contains(string.Empty))
            {
                list.Add(string.Empty);
            }
        }
    }
}
