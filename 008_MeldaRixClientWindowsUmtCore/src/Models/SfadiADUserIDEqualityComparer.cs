/*
 * Matches Active Directory users by ADGuid, ignoring case.
 */
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using System.Collections.Generic;

namespace MeldaRix.Client.Windows.Umt.Core.Models
{
    public class SfadiADUserIDEqualityComparer : IEqualityComparer<IMeldaRixActiveDirectoryUser>
    {
        public bool Equals(IMeldaRixActiveDirectoryUser x, IMeldaRixActiveDirectoryUser y)
        {
            // A null user or a null ADGuid never equals anything, not even itself, so such users
            // never match.
            if (x == null || y == null) return false;
            if (x.ADGuid == null || y.ADGuid == null) return false;
            return x.ADGuid.Equals(y.ADGuid, System.StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(IMeldaRixActiveDirectoryUser obj)
        {
            // Uses the same case-insensitive comparer as Equals, so "ABC" and "abc" share a hash;
            // a null ADGuid hashes to 0.
            return obj.ADGuid == null ? 0 : System.StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ADGuid);
        }
    }
}
