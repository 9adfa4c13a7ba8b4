/*
 * Treats two AD groups as equal when their ADGuid strings match ignoring case, for use in sets,
 * dictionaries and LINQ distinct operations.
 */
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using System.Collections.Generic;

namespace MeldaRix.Client.Windows.Umt.Core.Models
{
    public class SfadiADGroupEqualityComparer : IEqualityComparer<IMeldaRixActiveDirectoryGroup>
    {
        public bool Equals(IMeldaRixActiveDirectoryGroup x, IMeldaRixActiveDirectoryGroup y)
        {
            // A null group or a null ADGuid is never equal to anything, not even itself, so such
            // groups never merge with one another.
            if (x == null || y == null) return false;
            if (x.ADGuid == null || y.ADGuid == null) return false;
            return x.ADGuid.Equals(y.ADGuid, System.StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(IMeldaRixActiveDirectoryGroup obj)
        {
            // Hashes with the same case-insensitive comparer as Equals, so "AB" and "ab" land in
            // one bucket.
            return obj.ADGuid == null ? 0 : System.StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ADGuid);
        }
    }
}
