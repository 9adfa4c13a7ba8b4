namespace MeldaRix.Lorroro
{
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

    public static class SfadiUserSerializer
    {
        /// <summary>
        /// Reads a pipe-delimited header, a count, then records in header order. Throws
        /// InvalidDataException if the required leading columns are missing.
        /// </summary>
        public static SfadiUser[] FromBinary(byte[] bin)
        {
            SfadiUser[] users = null;

            using (var rdr = new BinaryReader(new MemoryStream(bin)))
            {
                var header = rdr.ReadString();
                // StartsWith allows later versions to append optional columns after UserID.
                if (!header.StartsWith(
"AccountID|ADGuid|FirstName|LastName|IsDisabled|IsEmployee|PrimaryEmail|EmailAddresses|SamAccountName|UPN|UserID",
                        StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidDataException(@"Header indicates mismatched property structure.
Expecting:
  AccountID|ADGuid|FirstName|LastName|IsDisabled|IsEmployee|PrimaryEmail|EmailAddresses|SamAccountName|UPN|UserID");
                }

                string[] subheaders = header.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                // Optional trailing columns are detected by name; each read below must stay in
                // header order.
                bool hasCompany = subheaders.Contains("Company", StringComparer.OrdinalIgnoreCase);
                bool hasZone = subheaders.Contains("ZoneID", StringComparer.OrdinalIgnoreCase);
                bool hasMasterFlag = subheaders.Contains("IsMasterAdmin", StringComparer.OrdinalIgnoreCase);


                // Slots beyond the records actually read remain null.
                users = new SfadiUser[rdr.ReadInt32()];
                int i = 0;

                while (rdr.BaseStream.Position < rdr.BaseStream.Length)
                {
                    try
                    {                        
                        var u = new SfadiUser();
                        u.AccountID = rdr.ReadString();
                        u.ADGuid = rdr.ReadString();
                        u.FirstName = rdr.ReadString();
                        u.LastName = rdr.ReadString();
                        u.IsDisabled = rdr.ReadBoolean();
                        u.IsEmployee = rdr.ReadBoolean();
                        u.PrimaryEmail = rdr.ReadString();
                        u.EmailAddresses = rdr.ReadString();
                        u.SamAccountName = rdr.ReadString();
                        u.UPN = rdr.ReadString();
                        u.UserID = rdr.ReadString();                        

                        if (hasCompany) { u.Company = rdr.ReadString(); }
                        if (hasZone) { u.DefaultZoneId = rdr.ReadString(); }
                        if (hasMasterFlag) { u.IsMasterAdmin = rdr.ReadBoolean(); }
                        // More records than the count causes IndexOutOfRangeException, which is
                        // not caught.
                        users[i++] = u;
                    }
                    catch (EndOfStreamException)
                    {
                        // A truncated final record is dropped and reading stops.
                        break;
                    }
                }
            }

            return users;
        }
    }

    /// <summary>
/// Provides a comparer for AD user IDs.
/// </summary>
    public class SfadiADUserIDEqualityComparer : IEqualityComparer<SfadiUser>
    {
        /// <summary>
        /// Determines whether the specified instances are equal.
        /// </summary>
        /// <param name="x">The first instance.</param>
        /// <param name="y">The second instance.</param>
        public bool Equals(SfadiUser x, SfadiUser y)
        {
        // Nulls, including null ADGuid, never compare equal.
        if (x == null || y == null) { return false; }
        if (x.ADGuid == null || y.ADGuid == null) { return false; }

            return x.ADGuid.Equals(y.ADGuid, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a hash code for the specified instance.
        /// </summary>
        public int GetHashCode(SfadiUser obj)
        {
        // Hash ignores case, matching Equals.
        if (obj.ADGuid != null) { return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ADGuid); }
        return 0;
        }
    }

/// <summary>
/// Provides a comparer for AD user email.
/// </summary>
    public class SfadiADUserEmailEqualityComparer : IEqualityComparer<SfadiUser>
    {
        /// <summary>
        /// Determines whether the specified instances are equal.
        /// </summary>
        /// <param name="x">The first instance.</param>
        /// <param name="y">The second instance.</param>
        public bool Equals(SfadiUser x, SfadiUser y)
        {
        if (x == null || y == null) { return false; }
        if (x.EmailAddressList == null || y.EmailAddressList == null) { return false; }

        // Equal when any address is shared; this is not transitive, so a and c may differ while
        // both equal b.
        return x.EmailAddressList.Overlaps(y.EmailAddressList);
        }

        /// <summary>
        /// Returns a hash code for the specified instance.
        /// </summary>
        public int GetHashCode(SfadiUser obj)
        {
        // Overlap equality cannot be hashed by content, so all users share one hash and
        // hashed collections fall back to Equals.
        return 0;
        }
    }

/// <summary>
/// Provides a equality comparer for AD Guid or primary email.
/// </summary>
    public class SfadiADUserIdOrEmailEqualityComparer : IEqualityComparer<SfadiUser>
    {
        /// <summary>
        /// Determines whether the specified instances are equal.
        /// </summary>
        /// <param name="x">The first instance.</param>
        /// <param name="y">The second instance.</param>
        public bool Equals(SfadiUser x, SfadiUser y)
        {
        if (x == null || y == null) { return false; }

            SfadiADUserIDEqualityComparer adIdcomp = new SfadiADUserIDEqualityComparer();
        SfadiADUserEmailEqualityComparer emailcomp = new SfadiADUserEmailEqualityComparer();

            // Equal when either the AD ids match or any email overlaps.
            return adIdcomp.Equals(x, y) || emailcomp.Equals(x, y);
        }

        /// <summary>
        /// Returns a hash code for the specified instance.
        /// </summary>
        public int GetHashCode(SfadiUser obj)
        {
            int guidHash = obj.ADGuid == null ? 0 : obj.ADGuid.GetHashCode();
        int emailHash = obj.PrimaryEmail == null ? 0 : obj.PrimaryEmail.GetHashCode();

            // Equality needs only one of id or email overlap, so all users share one hash and
            // hash-based lookups fall back to Equals.
            return 0;
        }
    }
}
