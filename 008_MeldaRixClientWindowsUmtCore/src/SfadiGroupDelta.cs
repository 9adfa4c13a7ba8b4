/*
 * Describes the changes needed on one group: whether its name differs and which member emails to
 * add or remove. It is built either from explicit email lists or by comparing a desired group with
 * the current one, and HasChanges is true when any of the three flags is set.
 */
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MeldaRix.Client.Windows.Umt.Core
{
    public sealed class SfadiGroupDelta
    {
        /// <summary>
        /// </summary>
        /// <param name="groupid"></param>
        /// <param name="namechanged"></param>
        /// <param name="addemails"></param>
        /// <param name="removeemails"></param>
        /// <exception cref="ArgumentNullException"><paramref name="groupid"/> was null or whitespace.</exception>
        public SfadiGroupDelta(String groupid, Boolean namechanged, IEnumerable<String> addemails = null, IEnumerable<String> removeemails = null)
        {
            // Only the id is validated; a null email list becomes an empty array, which leaves its
            // flag false.
            if (String.IsNullOrWhiteSpace(groupid)) { throw new ArgumentNullException("groupid"); }
            this.GroupID = groupid;
            this.NameChanged = namechanged;
            this.AddMemberEmails = addemails == null ? new string[0] : addemails.ToArray();
            this.MembersAdded = this.AddMemberEmails.Length != 0;
            this.RemoveMemberEmails = removeemails == null ? new string[0] : removeemails.ToArray();
            this.MembersRemoved = this.RemoveMemberEmails.Length != 0;
            
        }

        /// <summary>
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="desired"/> is null -OR- <paramref name="current"/> is null</exception>
        /// <exception cref="ArgumentException">If <paramref name="desired"/> does not "equal" <paramref name="current"/></exception>
        public SfadiGroupDelta(IMeldaRixActiveDirectoryGroup desired, IMeldaRixActiveDirectoryGroup current, IList<String> allowedMemberEmails = null)
        {
            if (desired == null) { throw new ArgumentNullException("desired"); }
            if (current == null) { throw new ArgumentNullException("current"); }
            // Equality of the two groups is decided by their own Equals; the name and members may
            // still differ.
            if (!desired.Equals(current)) { throw new ArgumentException("Original & Current objects do not represent the same Group."); }
            this.GroupID = current.GroupId;

            // Names are compared ignoring case, so "Sales" against "sales" is not a name change.
            this.NameChanged = !String.Equals(desired.Name, current.Name, StringComparison.OrdinalIgnoreCase);
                        

            // Case-insensitive sets drop duplicate emails and make "A@x" and "a@x" the same
            // member.
            var dMemberEmails = new HashSet<String>(desired.MemberEmails, StringComparer.OrdinalIgnoreCase);
            var cMemberEmails = new HashSet<String>(current.MemberEmails, StringComparer.OrdinalIgnoreCase);

            // A null allowed list becomes empty, and intersecting with it leaves no emails to add.
            if(allowedMemberEmails == null)
            { allowedMemberEmails = new string[0]; }

            // Adds are emails that are desired but not current, kept only when allowed; removals
            // ignore the allowed list. Example: desired {a, B}, current {b, c}, allowed {a} gives
            // add {a} and remove {c}.
            this.AddMemberEmails = dMemberEmails
                .Except(cMemberEmails, StringComparer.OrdinalIgnoreCase)
                .Intersect(allowedMemberEmails, StringComparer.OrdinalIgnoreCase)
                .ToArray();
            this.MembersAdded = this.AddMemberEmails != null && this.AddMemberEmails.Length != 0;

            this.RemoveMemberEmails = cMemberEmails
                .Except(dMemberEmails, StringComparer.OrdinalIgnoreCase)
                .ToArray();
            this.MembersRemoved = this.RemoveMemberEmails != null && this.RemoveMemberEmails.Length != 0;
        }

        public string GroupID { get; set; }

        public bool HasChanges
        {
            get { return this.NameChanged || this.MembersAdded || this.MembersRemoved; }
        }

        public bool NameChanged { get; private set; }

        public bool MembersAdded { get; private set; }

        public bool MembersRemoved { get; private set; }

        public string[] AddMemberEmails { get; private set; }

        public string[] RemoveMemberEmails { get; set; }
    }
}
