using System;
using System.Collections.Generic;
using System.Linq;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Represents the desired changes between a current <see cref="SfadiUser"/> instance and a desired <see cref="SfadiUser"/> instance.
    /// </summary>
    public sealed class SfadiUserDelta
    {
        public SfadiUserDelta(SfadiUser desired, SfadiUser current)
        {
            if (desired == null) throw new ArgumentNullException("desired");
            if (current == null) throw new ArgumentNullException("current");
            // Both instances must be the same user by SfadiUser.Equals, so the delta only compares
            // field values.
            if (!desired.Equals(current)) throw new ArgumentException("Original & Current instances do not represent the same User.");
            // A current account with no directory GUID means the account exists but is not yet
            // linked, so it is flagged for linking.
            this.LinkExisting = string.IsNullOrWhiteSpace(current.ADGuid);
            // For a master admin on either side only LinkExisting is computed. Every other flag
            // stays false, so a master admin's fields are never changed by a sync.
            if (desired.IsMasterAdmin || current.IsMasterAdmin) return;
            // This is one-way: an employee is never demoted to client here.
            this.PromoteClient = desired.IsEmployee && !current.IsEmployee;
            this.DisabledChanged = desired.IsDisabled != current.IsDisabled;
            this.PrimaryEmailChanged = !string.IsNullOrWhiteSpace(desired.PrimaryEmail) && !string.Equals(desired.PrimaryEmail, current.PrimaryEmail, StringComparison.OrdinalIgnoreCase) && !current.EmailAddressList.Contains(desired.PrimaryEmail, StringComparer.OrdinalIgnoreCase);
            // Names compare ignoring case, so a change of case alone is not pushed. A blank
            // desired name keeps the current one.
            this.LastNameChanged = !string.IsNullOrWhiteSpace(desired.LastName) && !string.Equals(desired.LastName, current.LastName, StringComparison.OrdinalIgnoreCase);
            this.FirstNameChanged = !string.IsNullOrWhiteSpace(desired.FirstName) && !string.Equals(desired.FirstName, current.FirstName, StringComparison.OrdinalIgnoreCase);
            // A change is flagged only when a desired limit exists and differs. No desired limit
            // never clears an existing one.
            this.QuotaChanged = desired.CustomQuotaLimit.HasValue && (!current.CustomQuotaLimit.HasValue || desired.CustomQuotaLimit.Value != current.CustomQuotaLimit.Value);
        }

        /// <summary>
        /// Unique ID of the <see cref="SfadiUser"/> instance that the delta is representing.
        /// </summary>
        public string UserID { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has changes.
        /// </summary>
        /// <value><c>true</c> if this instance has changes; otherwise, <c>false</c>.</value>
        public bool HasChanges
        {
            get
            {
                // CompanyChanged and ZoneChanged are included but never set by the constructor, so
                // they stay false.
                return
                    this.LinkExisting || this.PromoteClient || this.DisabledChanged ||
                    this.LastNameChanged || this.FirstNameChanged ||
                    this.PrimaryEmailChanged ||
                    this.CompanyChanged || this.ZoneChanged || this.QuotaChanged;
            }
        }

        /// <summary>
        /// Indicates that an account should be linked to an existing account.
        /// </summary>
        public bool LinkExisting { get; private set; }

        /// <summary>
        /// Chages the client status of the current user.
        /// </summary>
        public bool PromoteClient { get; private set; }

        /// <summary>
        /// Indicates whether the user's status should be changed.
        /// </summary>
        public bool DisabledChanged { get; private set; }

        /// <summary>
        /// Indicates whether the Last name needs to be updated.
        /// </summary>
        public bool LastNameChanged { get; private set; }

        /// <summary>
        /// Indicates whether the first name needs to be updated.
        /// </summary>
        public bool FirstNameChanged { get; private set; }

        /// <summary>
        /// Indicates whether the primary email address needs to be changed.
        /// </summary>
        public bool PrimaryEmailChanged { get; private set; }

        /// <summary>
        /// Indicates whether the company name needs to be updated.
        /// </summary>
        public bool CompanyChanged { get; private set; }

        /// <summary>
        /// Indicates whether the default zone ID assignment needs to be updated.
        /// </summary>
        public bool ZoneChanged { get; private set; }

        /// <summary>
        /// Indices whether the Quota needs to be changed.
        /// </summary>
        public bool QuotaChanged { get; private set; }
    }

    /// <summary>
    /// Represents the desired changes between a current <see cref="SfadiGroup"/> instance and a desired <see cref="SfadiGroup"/> instance.
    /// </summary>
    public sealed class SfadiGroupDelta
    {
        public SfadiGroupDelta(string groupid, bool namechanged, IEnumerable<string> addemails = null, IEnumerable<string> removeemails = null)
        {
            // The id must be non-blank. Null email lists become empty arrays, so AddMemberIDs and
            // RemoveMemberIDs are never null.
            if (string.IsNullOrWhiteSpace(groupid)) throw new ArgumentNullException("groupid");
            this.GroupID = groupid;
            this.NameChanged = namechanged;
            this.AddMemberIDs = addemails == null ? new string[0] : addemails.ToArray();
            this.MembersAdded = this.AddMemberIDs.Length > 0;
            this.RemoveMemberIDs = removeemails == null ? new string[0] : removeemails.ToArray();
            this.MembersRemoved = this.RemoveMemberIDs.Length > 0;
        }

        public SfadiGroupDelta(SfadiGroup desired, SfadiGroup current, IList<string> allowedMemberEmails = null)
        {
            if (desired == null) throw new ArgumentNullException("desired");
            if (current == null) throw new ArgumentNullException("current");
            if (!desired.Equals(current)) throw new ArgumentException("Original & Current objects do not represent the same Group.");
            this.GroupID = current.GroupId;
            this.NameChanged = !string.Equals(desired.Name, current.Name, StringComparison.OrdinalIgnoreCase);
            var desiredMemberSet = new HashSet<string>(desired.MemberEmails, StringComparer.OrdinalIgnoreCase);
            var currentMemberSet = new HashSet<string>(current.MemberEmails, StringComparer.OrdinalIgnoreCase);
            // With no allowed list nothing is added, though removals still happen.
            if (allowedMemberEmails == null) allowedMemberEmails = new string[0];
            // desired members not yet in the group, limited to the allowed emails.
            this.AddMemberIDs = desiredMemberSet.Except(currentMemberSet, StringComparer.OrdinalIgnoreCase).Intersect(allowedMemberEmails, StringComparer.OrdinalIgnoreCase).ToArray();
            this.MembersAdded = this.AddMemberIDs != null && this.AddMemberIDs.Length > 0;

            // any current user in the group that's not in the desired user set will be removed.
            this.RemoveMemberIDs = currentMemberSet.Except(desiredMemberSet, StringComparer.OrdinalIgnoreCase).ToArray();
            this.MembersRemoved = this.RemoveMemberIDs != null && this.RemoveMemberIDs.Length > 0;
        }

        public string GroupID { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has changes.
        /// </summary>
        /// <value><c>true</c> if this instance has changes; otherwise, <c>false</c>.</value>
        public bool HasChanges { get { return this.NameChanged || this.MembersAdded || this.MembersRemoved; } }

        /// <summary>
        /// Gets a value indicating whether the group name was changed.
        /// </summary>
        /// <value><c>true</c> if [name changed]; otherwise, <c>false</c>.</value>
        public bool NameChanged { get; private set; }

        /// <summary>
        /// Gets a value indicating whether members were added.
        /// </summary>
        /// <value><c>true</c> if [members added]; otherwise, <c>false</c>.</value>
        public bool MembersAdded { get; private set; }

        /// <summary>
        /// Gets a value indicating whether members were removed.
        /// </summary>
        /// <value><c>true</c> if members were removed; otherwise, <c>false</c>.</value>
        public bool MembersRemoved { get; private set; }

        /// <summary>
        /// Gets an array of Member User IDs to be added.
        /// </summary>
        public string[] AddMemberIDs { get; private set; }

        /// <summary>
        /// Gets an array of Member User IDs to be removed.
        /// </summary>
        public string[] RemoveMemberIDs { get; set; }
    }
}
