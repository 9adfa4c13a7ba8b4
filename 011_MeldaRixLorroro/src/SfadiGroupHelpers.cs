/*
 * Matches and loads SfadiGroup records. The comparer matches groups by ADGuid, ignoring case.
 * FromBinary reads a header string, an Int32 count, then five length-prefixed strings per group,
 * the last holding pipe-joined MeldaRix member ids.
 */
namespace MeldaRix.Lorroro
{
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;


    public class SfadiADGroupEqualityComparer : IEqualityComparer<SfadiGroup>
    {

        public bool Equals(SfadiGroup x, SfadiGroup y)
        {
        if (x == null || y == null) { return false; }
        // A group lacking an ADGuid equals no group.
        if (x.ADGuid == null || y.ADGuid == null) { return false; }

            return x.ADGuid.Equals(y.ADGuid, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(SfadiGroup obj)
        {
        // Hash ignores case, matching Equals.
        if (obj.ADGuid != null) { return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ADGuid); }
        // Groups without an ADGuid all hash to 0.
        return 0;
        }
    }


    public static class SfadiGroupSerializer
    {
        public static SfadiGroup[] FromBinary(byte[] bin)
        {
            SfadiGroup[] groups = null;

            using (var rdr = new BinaryReader(new MemoryStream(bin)))
            {
                string[] pipe = new []{"|"};
                var header = rdr.ReadString();
                // Field names and order must match exactly, ignoring case; any other header stops
                // the read before any group is built.
                if (!header.Equals("AccountID|GroupID|ADGuid|Name|Members", StringComparison.OrdinalIgnoreCase)) {
                    throw new InvalidDataException(@"Header indicates mismatched property structure.
Expecting:
  AccountID|GroupID|ADGuid|Name|Members");
                }

                // Array length comes from the stored count, not from how many records follow;
                // slots never filled stay null.
                groups = new SfadiGroup[rdr.ReadInt32()];
                string[] members = null;
                int i = 0;

                // A record cut off mid-field throws EndOfStreamException, which ends the loop and
                // drops that partial group.
                while (rdr.BaseStream.Position < rdr.BaseStream.Length)
                {
                    try {
                        var g = new SfadiGroup();
                        g.AccountID = rdr.ReadString();
                        g.GroupId = rdr.ReadString();
                        g.ADGuid = rdr.ReadString();
                        g.Name = rdr.ReadString();

                        var memberIds = rdr.ReadString();
                        // For example "u1||u2" gives ["u1", "u2"]; a blank field leaves
                        // MeldaRixMemberIDs empty.
                        if (!string.IsNullOrWhiteSpace(memberIds)) {
                            members = memberIds.Split(pipe, StringSplitOptions.RemoveEmptyEntries);
                            g.MeldaRixMemberIDs.AddRange(members);
                            Array.Clear(members, 0, members.Length);
                        }
                        groups[i++] = g;
                    }
                    catch (EndOfStreamException) {
                        // That's the end of that then.
                        break;
                    }
                }
            }

            return groups;
        }
    }

}
