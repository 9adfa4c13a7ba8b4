using System;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Represents the scoped subset of MeldaRix.Api.Models.Account that is relevant to the Sfadi context
    /// </summary>
    [Serializable]
    public class SfadiAccountDto
    {
        /// <summary>
        /// A MeldaRix account resource id.
        /// </summary>
        public string AccountID { get; set; }

        /// <summary>
        /// The subdomain of the account's meldarix domain
        /// </summary>
        public string Subdomain { get; set; }

        /// <summary>
        /// A value indicating that active directory integration is enabled for the account
        /// </summary>
        public bool IsActiveDirectoryEnabled { get; set; }

        /// <summary>
        /// A value indicating that zones are enabled for the account
        /// </summary>
        public bool AreZonesEnabled { get; set; }

        /// <summary>
        /// The account's default zone resource id
        /// </summary>
        public string DefaultZoneID { get; set; }

        /// <summary>
        /// A value indicating the user can manage users for the account
        /// </summary>
        public bool CanManageUsers { get; set; }

        /// <summary>
        /// A value indicating the user can manage groups for the account
        /// </summary>
        public bool CanManageGroups { get; set; }

        /// <summary>
        /// A value indicating whether the user has admin access to MeldaRix SSO settings
        /// </summary>
        public bool IsSsoAdmin { get; set; }

        /// <summary>
        /// Indicates whether user quotas are enabled for the account
        /// </summary>
        public bool HasQuotas { get; set; }

        /// <summary>
        /// The account quota limit in GB, or null if no limit
        /// </summary>
        public int? QuotaLimit { get; set; }
    }
}
