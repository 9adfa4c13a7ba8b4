/*
 * Bulk add and remove helpers for any collection, and sorted insertion into a list.
 */
using System.Collections.Generic;
using System.Linq;

namespace MeldaRix.Client.Windows.WPF
{
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            // The items are copied first, so a sequence computed from the collection itself is not
            // enumerated while the collection changes.
            foreach (var item in items.ToList())
            {
                collection.Add(item);
            }
        }

        public static void RemoveRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                collection.Remove(item);
            }
        }

        /// <summary>
        /// Inserts the item before the first element that sorts after it.
        /// </summary>
        public static void InsertSorted<T>(this IList<T> list, T item, IComparer<T> comparer)
        {
            var index = 0;
            // The <= 0 test steps past equal elements, so the new item goes after its equals.
            // Example: inserting 2 into [1,2,3] stops at index 2, giving [1,2,2,3]. The scan is
            // linear and assumes the list is already sorted by the same comparer.
            while (index < list.Count && comparer.Compare(list[index], item) <= 0)
            {
                index++;
            }
            list.Insert(index, item);
        }
    }
}
