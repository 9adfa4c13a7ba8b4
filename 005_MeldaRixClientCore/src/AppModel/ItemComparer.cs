/*
 * Provides item equality and sort ordering for collections. ItemComparerHelper compares the core
 * fields of an item, and ItemEqualityComparer delegates to IEquatable<Item> for items of the same
 * runtime type. ItemComparer.Create picks an ascending or descending comparer for a CollectionSort
 * field. Both comparers place folders relative to files and the file box, then compare by the
 * chosen field.
 */
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.Enums;
using MeldaRix.Client.Core.Exceptions;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MeldaRix.Client.Core.Extensions;

namespace MeldaRix.Client.Core.AppModel
{
    internal static class ItemComparerHelper
    {
        /// <summary>
        /// Favorites are compared only by whether they are present, not by their content.
        /// </summary>
        internal static bool Equals(Item x, Item y)
        {
            return x.ProgenyEditDate == y.ProgenyEditDate
                                       && x.StreamID == y.StreamID
                                       && x.Id == y.Id
                                       && x.Description == y.Description
                                       && x.Name == y.Name
                                       && x.FileName == y.FileName
                                       && FavoritesEqual(x, y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool FavoritesEqual(Item x, Item y)
        {
            // Returns true when both favorites are set or both are null.
            if (x.Favorite != null)
                return
                    y.Favorite != null;

            return
                y.Favorite == null;
        }
    }

    public abstract class ItemComparer : IComparer<Item>
    {
        public static ItemComparer Create(bool ascending, CollectionSort field)
        {
            if (!ascending)
                return new DescendingComparer(field);

            return new AscendingComparer(field);
        }

        protected readonly CollectionSort Field;

        protected ItemComparer(CollectionSort field)
        {
            Field = field;
        }

        /// <summary>
        /// Folders sort before non-folders. Between two folders, a file box comes first, and
        /// otherwise the field comparison decides.
        /// </summary>
        public virtual int Compare(Item x, Item y)
        {
            var xIsFolder = x as Folder;
            var yIsFolder = y as Folder;

            if (xIsFolder != null && yIsFolder != null)
            {
                if (x.IsFileBox())
                    return -1;

                if (y.IsFileBox())
                    return 1;

                return InnerCompare(x, y);
            }

            if (xIsFolder != null)
                return -1;

            if (yIsFolder != null)
                return 1;

            return InnerCompare(x, y);
        }

        protected virtual int InnerCompare(Item x, Item y)
        {
            // A null item compares as equal to anything.
            if (x == null || y == null) return 0;
            switch (Field)
            {
                case CollectionSort.Date:
                    // Uses ProgenyEditDate when present, otherwise CreationDate. If both are
                    // missing, the value is DateTime's default.
                    return DateTime.Compare(x.ProgenyEditDate.HasValue ? x.ProgenyEditDate.GetValueOrDefault() : x.CreationDate.GetValueOrDefault(), y.ProgenyEditDate.HasValue ? y.ProgenyEditDate.GetValueOrDefault() : y.CreationDate.GetValueOrDefault());
                case CollectionSort.Name:
                    return string.Compare(x.Name, y.Name);
                case CollectionSort.Size:
                    return x.FileSizeBytes.GetValueOrDefault().CompareTo(y.FileSizeBytes.GetValueOrDefault());
                case CollectionSort.Creator:
                    return string.Compare(x.CreatorNameShort, y.CreatorNameShort, StringComparison.CurrentCulture);
            }

            // Any CollectionSort value without a case above ends here.
            throw new MeldaRixException("ItemComparer does not return on all branches. Sort function is incomplete.");
        }
    }


    public class AscendingComparer : ItemComparer
    {
        public AscendingComparer(CollectionSort field): base(field) { }
    }


    /// <summary>
    /// Reverses the field order by swapping the arguments to InnerCompare. It also flips the
    /// folder-before-file placement, except for the file box.
    /// </summary>
    public class DescendingComparer : AscendingComparer
    {
        public DescendingComparer(CollectionSort field): base(field) { }

        protected override int InnerCompare(Item x, Item y)
        {
            return base.InnerCompare(y, x);
        }

        public override int Compare(Item x, Item y)
        {
            // True when exactly one of the two items is a Folder.
            var inflate = x is Folder ^ y is Folder;

            var r = base.Compare(x, y);

            if (!inflate)
                return r;

            if (x.IsFileBox())
                return -1;

            if (y.IsFileBox())
                return 1;

            // For example, with x a plain folder and y a file, the base comparison gives -1, and
            // this returns 1, so the folder goes after the file.
            return r * -1;
        }
    }

    public class ItemEqualityComparer : IEqualityComparer<Item>
    {
        public static readonly IEqualityComparer<Item> Default = new ItemEqualityComparer();

        public bool Equals(Item x, Item y)
        {
            // Two nulls, or the same instance, are equal.
            if (ReferenceEquals(x, y))
                return true;

            if (x == null || y == null)
                return false;

            if (x.GetType() != y.GetType())
                return false;

            // Types that do not implement IEquatable<Item> are never equal, except to the same
            // instance.
            var xx = x as IEquatable<Item>;
            if (xx != null)
                return xx.Equals(y);

            return false;
        }

        public int GetHashCode(Item obj)
        {
            // The hash uses only Id, and a null item or null Id hashes to 0.
            return obj?.Id?.GetHashCode() ?? 0;
        }
    }
}
