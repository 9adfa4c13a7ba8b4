/*
 * Contract for a user that links a platform UserId to an Active Directory ADGuid. It carries the
 * profile fields, state flags, email set and policies that the user actions turn into change lines
 * and descriptions.
 */
using System;
using System.Collections.Generic;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Windows.Umt.Core.Interfaces
{
    public interface IMeldaRixActiveDirectoryUser : IMeldaRixBaseObject, IEquatable<IMeldaRixActiveDirectoryUser>
    {
        string UserId { get; set; }
        string LastName { get; set; }
        string FirstName { get; set; }
        string ADGuid { get; set; }
        string Company { get; set; }
        bool? NotifyOnCreate { get; set; }
        bool? AddToSharedAddressBook { get; set; }
        /// <summary>
        /// Nullable; UpdateUserAction treats null as not disabled when choosing its prefix.
        /// </summary>
        bool? IsDisabled { get; set; }
        bool IsEmployee { get; set; }
        bool IsMasterAdmin { get; set; }
        string PrimaryEmail { get; set; }
        HashSet<string> EmailAddressList { get; set; }

        bool HasSfadiLink { get; }

        bool CanCreate { get; set; }
        bool CanUpdate { get; set; }

        /// <summary>
        /// Get-only dictionary keyed by PolicyCategory, listed in change lines through
        /// LoggingHelper.GetPoliciesListing.
        /// </summary>
        Dictionary<PolicyCategory, UserPolicy> Policies { get; }

        string SourceObjectDescription { get; set; }
        string SourceRuleDescription { get; set; }
    }
}
