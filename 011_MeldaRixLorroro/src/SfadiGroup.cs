/*
 * Holds one group record and makes groups equal when their GroupId matches without regard to case,
 * so they can be matched in hash-based collections. Display text prefers Name and then GroupId.
 */
namespace MeldaRix.Lorroro
{
    using System;
    using System.Collections.Generic;

    using Newtonsoft.Json;

    [Serializable]
    public class SfadiGroup : MeldaRixBaseObject, IEquatable<SfadiGroup>
    {
        /// <summary>
        /// Marked [NonSerialized], as is the email list below, so serializers that honor the
        /// attribute skip both while the directory member list is kept.
        /// </summary>
        [NonSerialized]
        private readonly List<string> _meldarixMemberIds = new List<string>();

        [NonSerialized]
        private readonly List<string> _memberEmails = new List<string>();

        private readonly List<string> _adMemberIds = new List<string>();

        /// <summary>
        /// Falls back from Name to GroupId to an empty string. An empty Name is returned as is,
        /// unlike in ToString. Assigned values are discarded.
        /// </summary>
        public override string SafeDesc
        {
            get
            {
                return this.Name ?? this.GroupId ?? string.Empty;
            }

            set
            {
            }
        }

        public string AccountID { get; set; }

        public string GroupId { get; set; }

        public string ADGuid { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Each list is exposed directly, so callers fill it in place.
        /// </summary>
        public List<string> MeldaRixMemberIDs => this._meldarixMemberIds;

        public List<string> MemberEmails => this._memberEmails;

        public List<string> ADMemberIDs => this._adMemberIds;

        /// <summary>
        /// A group without a GroupId equals no group, itself included. For example, "G1" and "g1"
        /// match.
        /// </summary>
        public bool Equals(SfadiGroup other)
        {
            if (other == null)
            {
                return false;
            }

            if (this.GroupId == null || other.GroupId == null)
            {
                return false;
            }

            return this.GroupId.Equals(other.GroupId, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return obj is SfadiGroup && this.Equals(obj as SfadiGroup);
        }

        /// <summary>
        /// Uses the same case-blind comparison as Equals, so equal groups hash alike. A null
        /// GroupId hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.GroupId != null)
            {
                return StringComparer.OrdinalIgnoreCase.GetHashCode(this.GroupId);
            }

            return 0;
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(this.Name))
            {
                return this.Name;
            }

            return "[no name]";
        }
    }
}
