/*
 * Holds one user record: identity, directory and name fields, optional permission flags, a quota
 * override and the user's email addresses. Users are equal when their UserID matches without
 * regard to case. That equality also keys the conflict map, which links other users to a rule ID
 * and raises ConflictsChanged on each AddConflict call. The address set is parsed from a
 * pipe-separated string on first read.
 */
namespace MeldaRix.Lorroro
{
    using System;
    using System.Collections.Generic;

    using Newtonsoft.Json;

    [Serializable]
    public class SfadiUser : MeldaRixBaseObject, IEquatable<SfadiUser>
    {
        /// <summary>
        /// Keys match through Equals and GetHashCode, that is, by UserID ignoring case. Adding a
        /// second user with the same UserID in any casing makes Add throw.
        /// </summary>
        [NonSerialized]
        protected readonly Dictionary<SfadiUser, string> _conflicts = new Dictionary<SfadiUser, string>();
        [NonSerialized]
        private HashSet<string> _emailaddresses;

        public override string SafeDesc
        {
            get
            {
                return this.PrimaryEmail ?? this.UserID ?? string.Empty;
            }

            set
            {
            }
        }

        public string UserID { get; set; }

        public string AccountID { get; set; }

        public string LastName { get; set; }

        public string FirstName { get; set; }

        public string ADGuid { get; set; }

        public string UPN { get; set; }

        public string SamAccountName { get; set; }

        public string Company { get; set; }

        public string DefaultZoneId { get; set; }

        public bool HasQuotaBeenSet { get; private set; }

        public int? CustomQuotaLimit { get; private set; }
        
        /// <summary>
        /// HasQuotaBeenSet separates an explicit limit from none at all. For example,
        /// SetCustomQuotaLimit(null) leaves CustomQuotaLimit null but sets HasQuotaBeenSet to true.
        /// </summary>
        public void SetCustomQuotaLimit(int? newLimit)
        {
            this.CustomQuotaLimit = newLimit;
            this.HasQuotaBeenSet = true;
        }

        public bool? AutoConfirm { get; set; }

        public bool? CanUseFileBox { get; set; }

        public bool? AddToSharedAddressBook { get; set; }

        public bool? CanAdminSharedAddressBook { get; set; }

        public bool? NotifyOnCreate { get; set; }

        public bool? CanCreateRootFolders { get; set; }

        public bool? CanManageUsers { get; set; }

        public bool? CanSeeMySettings { get; set; }

        public bool? CanSendDocsForESig { get; set; }

        public bool? IsDisabled { get; set; }

        public bool IsEmployee { get; set; }

        public bool IsMasterAdmin { get; set; }

        public string PrimaryEmail { get; set; }

        public string EmailAddresses { get; set; }

        /// <summary>
        /// Parsed once and cached, so later changes to EmailAddresses are not seen here. For
        /// example, "a@x|B@x" gives two entries, and Contains("b@x") is true because comparison
        /// ignores case. "a||b" also adds an empty entry. Assigned values are discarded.
        /// </summary>
        public HashSet<string> EmailAddressList
        {
            get
            {
                if (this._emailaddresses != null)
                {
                    return this._emailaddresses;
                }

                if (string.IsNullOrEmpty(this.EmailAddresses))
                {
                    this._emailaddresses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                }
                else
                {
                    this._emailaddresses =
                        new HashSet<string>(
                            this.EmailAddresses.Split("|".ToCharArray()),
                            StringComparer.OrdinalIgnoreCase);
                }

                return this._emailaddresses;
            }

            set
            {
            }
        }

        /// <summary>
        /// True only when ADGuid has a non-whitespace character.
        /// </summary>
        public bool HasSfadiLink => !string.IsNullOrWhiteSpace(this.ADGuid);

        public bool CanCreate { get; set; }

        public bool CanUpdate { get; set; }

        /// <summary>
        /// A null user adds nothing, but the event is still raised.
        /// </summary>
        public void AddConflict(SfadiUser conflictedUser, string ruleId)
        {
            if (conflictedUser != null)
            {
                this._conflicts.Add(conflictedUser, ruleId);
            }

            this.OnConflictsChanged();
        }

        public IReadOnlyDictionary<SfadiUser, string> Conflicts => this._conflicts;

        public bool HasConflicts => this.Conflicts.Count > 0;

        public event EventHandler ConflictsChanged;

        protected void OnConflictsChanged()
        {
            this.ConflictsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A user without a UserID equals no user, itself included.
        /// </summary>
        public bool Equals(SfadiUser other)
        {
            if (other == null)
            {
                return false;
            }

            if (this.UserID == null || other.UserID == null)
            {
                return false;
            }

            return this.UserID.Equals(other.UserID, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return obj is SfadiUser && this.Equals(obj as SfadiUser);
        }

        /// <summary>
        /// Uses the same case-blind comparison as Equals, so equal users hash alike. A null UserID
        /// hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.UserID != null)
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(this.UserID);
            }
            return 0;
        }

        public override string ToString()
        {
            // Gives "Last, First". Null names format as empty, for example ", Ann".
            return string.Format("{0}, {1}", this.LastName, this.FirstName);
        }
    }
}
