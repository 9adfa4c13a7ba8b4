/*
 * Small extension helpers for sequences, lists and observable collections. Most mutate the
 * collection passed in, and none are thread-safe beyond what the target collection gives. The two
 * SyncWith overloads rebuild an ObservableCollection by clearing it and re-adding entries, so
 * observers see a reset followed by one add per entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MeldaRix.Client
{
    /// <summary>
    /// Collection helpers used across the client.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Any stops after the first element, so only one element of a lazy source is pulled.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Copies into a new list so later changes to the source do not show in the result.
        /// </summary>
        public static IReadOnlyList<T> Snapshot<T>(this IEnumerable<T> source) => source.ToList();

        /// <summary>
        /// List.Sort is not stable, so equal elements may change order.
        /// </summary>
        public static void QuickSort<T>(this List<T> list, IComparer<T> comparer) => list.Sort(comparer);

        public static void RemoveAll<T>(this IList<T> list, Func<T, bool> predicate)
        {
            // Walks backwards so a removal only shifts elements that were already visited.
            for (var i = list.Count - 1; i >= 0; i--)
            {
                if (predicate(list[i]))
                {
                    list.RemoveAt(i);
                }
            }
        }

        public static bool RemoveFirst<T>(this IList<T> list, Func<T, bool> predicate)
        {
            // Stops at the first match; later matches stay.
            for (var i = 0; i < list.Count; i++)
            {
                if (predicate(list[i]))
                {
                    list.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        public static void InsertSorted<T>(this IList<T> list, T item, IComparer<T> comparer = null)
        {
            comparer = comparer ?? Comparer<T>.Default;
            var index = 0;
            // Using <= moves past equal elements, so the new item lands after them: inserting 3
            // into [1,3,3,5] stops at index 3 and gives [1,3,3,3,5].
            while (index < list.Count && comparer.Compare(list[index], item) <= 0)
            {
                index++;
            }

            list.Insert(index, item);
        }

        /// <summary>
        /// Makes the collection hold the given items, in their order.
        /// </summary>
        public static void SyncWith<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            // The source is materialized before Clear, so a source built from this collection is
            // still readable.
            var list = items.ToList();
            collection.Clear();
            foreach (var item in list)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Makes the collection hold one entry per source item, keeping an existing entry whose key
        /// the comparer finds equal (none with a null comparer) and creating the others; returns the
        /// entries dropped.
        /// </summary>
        public static IEnumerable<T> SyncWith<T, TKey>(this ObservableCollection<T> collection, IEnumerable<TKey> source, Func<T, TKey> key, Func<TKey, T> create, IEqualityComparer<TKey> comparer)
            where T : class
        {
            var old = collection.ToList();
            var items = source.ToList();
            collection.Clear();
            foreach (var item in items)
            {
                // A null comparer never matches, so every entry is created anew and all old
                // entries are returned.
                var match = comparer == null ? null : old.FirstOrDefault(o => comparer.Equals(key(o), item));
                // Removing a reused entry stops it from matching a second, duplicate key. From
                // [A(key 1), B(key 2)] and keys [2,3], B is kept, 3 is created and [A] is
                // returned.
                old.Remove(match);
                collection.Add(match ?? create(item));
            }

            return old;
        }
    }
}
