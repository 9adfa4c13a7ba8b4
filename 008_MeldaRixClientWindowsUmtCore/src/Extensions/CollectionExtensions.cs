/*
 * Splits a sequence into consecutive chunks of a fixed size after copying it into one array, so
 * the source is enumerated once and each chunk is its own array; only the last chunk may be
 * shorter. A null source throws.
 */
namespace MeldaRix.Client.Windows.Umt.Core.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class CollectionExtensions
    {
        public static IEnumerable<IEnumerable<T>> Partition<T>(
            this IEnumerable<T> source,
            int partitionSize)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            // No data on any partition.  Empty IEnumerable.
            if (partitionSize < 1)
                return Enumerable.Empty<IEnumerable<T>>();

            T[] sourceArray = source.ToArray();

            int remainder;
            // Ten items with a size of 3 give 3 full chunks and a remainder of 1, so the count
            // rises to 4.
            int partitionCount = Math.DivRem(sourceArray.Length, partitionSize, out remainder);
            bool hasRemainder = remainder != 0;
            if (hasRemainder)
            {
                partitionCount++;
            }

            // An empty source gives a count of 0 and an empty result.
            if (partitionCount == 0)
                return Enumerable.Empty<IEnumerable<T>>();

            var retval = new List<IEnumerable<T>>(partitionCount);
            for (int i = 0; i < sourceArray.Length; i += partitionSize)
            {
                // The last chunk, when there is a remainder, takes what is left: at i = 9 of 10
                // items its length is 1, giving chunks of 3, 3, 3 and 1.
                var length = hasRemainder && retval.Count == partitionCount - 1
                                 ? sourceArray.Length - i
                                 : partitionSize;
                var partition = new T[length];
                Array.Copy(sourceArray, i, partition, 0, length);
                retval.Add(partition);
            }

            return retval;
        }
    }
}
