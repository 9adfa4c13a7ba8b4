/*
 * Splits a sequence into fixed-size chunks after copying it to an array; SyncActionHelpers uses it
 * to break large group member lists into per-call batches.
 */
namespace MeldaRix.Lorroro
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class CollectionExtensions
    {
        public static IEnumerable<IEnumerable<T>> Partition<T>(this IEnumerable<T> source, int partitionSize)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            // A size below 1 yields no chunks instead of throwing.
            if (partitionSize < 1)
            {
                return Enumerable.Empty<IEnumerable<T>>();
            }

            // Get array copy for random access
            var sourceArray = source.ToArray();

            // Partition
            var partitionCount = Math.DivRem(sourceArray.Length, partitionSize, out int remainingSize);
            // The count rounds up for a remainder: 7 items with size 3 give 2 full chunks plus 1,
            // so 3.
            var includesPartialPartition = remainingSize != 0;
            if (includesPartialPartition)
            {
                partitionCount++;
            }
            // An empty source gives zero chunks here.
            if (partitionCount == 0)
            {
                return Enumerable.Empty<IEnumerable<T>>();
            }

            var rtn = new List<IEnumerable<T>>(partitionCount);
            for (var partitionStart = 0; partitionStart < sourceArray.Length; partitionStart += partitionSize)
            {
                // Only the last chunk shrinks: for 7 items with size 3, starts 0, 3 and 6 give
                // sizes 3, 3 and 7-6=1.
                var chunkSize = includesPartialPartition && rtn.Count == partitionCount - 1 ? sourceArray.Length - partitionStart : partitionSize;

                var chunk = new T[chunkSize];
                Array.Copy(sourceArray, partitionStart, chunk, 0, chunkSize);
                rtn.Add(chunk);
            }

            return rtn;
        }
    }
}
