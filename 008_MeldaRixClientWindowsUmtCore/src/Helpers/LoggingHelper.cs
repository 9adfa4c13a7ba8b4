/*
 * Builds human-readable strings for log output: a comma-separated listing of policies by category
 * with their resolved names, and a "Domain: …, User: …" line from credential objects or raw
 * strings.
 */
using NullGuardEx;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.ViewModels;
using MeldaRix.Lorroro;
using MeldaRix.Client.Windows.Umt.Core.Services;
using System.Collections.Generic;
using System.Linq;

namespace MeldaRix.Client.Windows.Umt.Core.Helpers
{
    public static class LoggingHelper
    {
        #region Policies

        /// <summary>
        /// Entries whose policy or policy ID is null are dropped, so an empty or all-null
        /// dictionary yields an empty string.
        /// </summary>
        public static string GetPoliciesListing([CheckNull] Dictionary<PolicyCategory, UserPolicy> policies)
        {
            if (policies == null)
            {
                throw new System.ArgumentNullException(nameof(policies), "[NullGuardEx] policies is null.");
            }

            try
            {
                // Internally the policy IDs will be passed, so we need to map to the name for the logs.
                var dataService = ServiceLocator.Current.GetInstance<IMeldaRixDataService>();
                // Deferred query; the name lookups run inside string.Join, so their failures land
                // in the catch below.
                var entries = policies
                    .Where(p => p.Value?.Id != null)
                    .Select(p => $"{p.Key} = {dataService.GetPolicyName(p.Value.Id)}");

                // Example: two entries give "Security = Strict, Network = Default"; the trim only
                // acts if a name ends in a comma or space.
                return string.Join(", ", entries).TrimEnd(',', ' ');
            }
            catch
            {
                // Any failure, including a lookup error, yields this fixed text so logging never
                // throws.
                return "Error generating Policies Listing";
            }
        }

        #endregion

        #region Domain/Username

        public static string GetDomainAndUserName(IDomainCredentialProvider creds)
        {
            return GetDomainAndUserName(creds.DomainName, creds.UserName);
        }

        public static string GetDomainAndUserName(DomainCredentials domainCreds)
        {
            return GetDomainAndUserName(domainCreds.DomainName, domainCreds.UserName);
        }

        public static string GetDomainAndUserName(string domainName, string userName)
        {
            // A blank domain prints as empty and a blank user as "{PassThrough}", e.g. (null, " ")
            // gives "Domain: , User: {PassThrough}".
            var d = string.IsNullOrWhiteSpace(domainName) ? "" : domainName;
            var u = string.IsNullOrWhiteSpace(userName) ? "{PassThrough}" : userName;
            return "Domain: " + d + ", User: " + u;
        }
        #endregion
    }
}
