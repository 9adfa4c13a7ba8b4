using System;
using System.Collections.Generic;
using System.Linq;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Contract for the cached data the tool reads and writes. Each cached area (account, users,
    /// groups, zones, support info, config) has its own Refresh and Clear, so one can be reloaded
    /// without touching the others. ClearAll covers every area at once. Callers should check
    /// IsValid before relying on any member.
    /// </summary>
    public interface IMeldaRixDataProvider
    {
        /// <summary>
        /// Returns true if data provider is functioning, false otherwise.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Clear all cached data
        /// </summary>
        void ClearAll();

        /// <summary>
        /// Returns account info.
        /// </summary>
        SfadiAccountDto AccountInfo { get; }

        /// <summary>
        /// Refreshes account info.
        /// </summary>
        void RefreshAccountInfo();

        /// <summary>
        /// Name of the user the provider is operating as.
        /// </summary>
        string OperatorName { get; }

        /// <summary>
        /// Returns the roles of the calling operator.
        /// </summary>
        OperatorRoles Roles { get; }

        /// <summary>
        /// Returns true if operator has permission to select zones on user provision.
        /// </summary>
        bool CanSelectUserZone { get; }

        /// <summary>
        /// Returns true if operator has permission to enforce quota limits on user provision.
        /// </summary>
        bool CanSetQuotaLimit { get; }

        /// <summary>
        /// Returns all MeldaRix users.
        /// </summary>
        HashSet<SfadiUser> Users { get; }

        /// <summary>
        /// Returns users linked to existing AD user accounts.
        /// </summary>
        HashSet<SfadiUser> LinkedUsers { get; }

        /// <summary>
        /// Returns client access users.
        /// </summary>
        ICollection<SfadiUser> Clients { get; }

        /// <summary>
        /// Returns employee access users.
        /// </summary>
        ICollection<SfadiUser> Employees { get; }

        /// <summary>
        /// Refreshes user list.
        /// </summary>
        void RefreshUsers();

        /// <summary>
        /// Clears cached user data.
        /// </summary>
        void ClearUsers();

        /// <summary>
        /// Finds a user in the MeldaRix user list that matches the id provided.
        /// </summary>
        /// <param name="adId">The id fo the user to be found.</param>
        /// <param name="alreadyNormalized">True if the id is already normalized, if false it will be normalized outside of the function.  This is used for resource optimization.  Keep in mind that this parameter only serves to prevent another normalization function call.</param>
        SfadiUser FindUserMatchById(string adId, bool alreadyNormalized = false, bool retrieveQuotaInfo = false);

        /// <summary>
        /// Finds a MeldaRix user matching the user provided by id or email
        /// </summary>
        /// <param name="desired">The SfadiUser representing the desired User to find.</param>
        /// <returns>A MeldaRix user matching the user provided by user principal name or email.</returns>
        SfadiUser FindUserMatchByIdOrEmail(SfadiUser desired);

        /// <summary>
        /// Finds a MeldaRix user matching the user provided by user principal name or email
        /// </summary>
        /// <param name="adUser">The AD User object representing the User to find.</param>
        /// <returns>A MeldaRix user matching the user provided by user principal name or email.</returns>
        SfadiUser FindUserMatchByIdOrEmail(IUser adUser);

        /// <summary>
        /// Returns true if a user exists in the MeldaRix Users object with a email (username or email) that matches the "email" field.
        /// </summary>
        /// <returns>True if there is a user match</returns>
        bool TryFindMatchByEmail(string email, out SfadiUser user);

        /// <summary>
        /// Returns MeldaRix groups.
        /// </summary>
        ICollection<SfadiGroup> Groups { get; }

        /// <summary>
        /// Refreshes group list.
        /// </summary>
        void RefreshGroups();

        /// <summary>
        /// Clears cached group data.
        /// </summary>
        void ClearGroups();

        /// <summary>
        /// Returns all MeldaRix zones.
        /// </summary>
        ICollection<MeldaRixZoneDto> Zones { get; }

        /// <summary>
        /// Refreshes user zone list.
        /// </summary>
        void RefreshZones();

        /// <summary>
        /// Clears cached user zone data.
        /// </summary>
        void ClearZones();

        /// <summary>
        /// Raised when zone list is refreshed.
        /// </summary>
        event EventHandler ZonesChanged;

        /// <summary>
        /// Returns false if zone management isn't available for the current customer account, true otherwise.
        /// </summary>
        bool IsZoneManagementAvailable { get; }

        /// <summary>
        /// Returns support information provided by the tenant
        /// </summary>
        Dictionary<string, object> SupportInfo { get; }

        /// <summary>
        /// Returns the url to reach the tenant's knowledge base
        /// </summary>
        string KbUrl { get; }

        /// <summary>
        /// Returns support email address from the tenancy.
        /// </summary>
        string SupportEmailAddress { get; }

        /// <summary>
        /// Returns support phone numbers from the tenancy.
        /// </summary>
        List<SupportPhoneNumber> SupportPhoneNumbers { get; }

        /// <summary>
        /// Clears cached support info data.
        /// </summary>
        void ClearSupportInfo();

        /// <summary>
        /// Refreshes support info data.
        /// </summary>
        void RefreshSupportInfo();

        /// <summary>
        /// Returns the UMT config.
        /// </summary>
        string UmtConfig { get; }

        /// <summary>
        /// Refreshes the UMT config data.
        /// </summary>
        void RefreshUmtConfig();

        /// <summary>
        /// Saves the UMT config data.
        /// </summary>
        void SaveUmtConfig(string configjson);

        /// <summary>
        /// Looks up one zone by its id. Callers should allow for an id that matches no zone,
        /// because the contract does not say what comes back in that case. When the zone list has
        /// changed, call RefreshZones before this.
        /// </summary>
        MeldaRixZoneDto GetZoneById(string id);

        /// <summary>
        /// Records whether the tool is in link-reset mode. A later call to GetLinkResetModeStatus
        /// should reflect the value set here.
        /// </summary>
        void UpdateLinkResetModeStatus(bool isInLinkResetMode);

        /// <summary>
        /// Reads the current link-reset mode status as a GlobalLinkResetModeStatus rather than a
        /// plain bool, so callers get the whole status object. Pair this with
        /// UpdateLinkResetModeStatus when switching modes.
        /// </summary>
        GlobalLinkResetModeStatus GetLinkResetModeStatus();
    }
}
