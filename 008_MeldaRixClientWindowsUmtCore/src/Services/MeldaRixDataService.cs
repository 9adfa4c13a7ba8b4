/*
 * Wraps the API client held by the app service to fetch clients, employees and shared groups as
 * local user and group objects, and to keep a per-category cache of policies. RefreshPoliciesAsync
 * fills that cache, and the policy lookups and default-policy properties read only from it, so
 * they see nothing until a refresh has completed. Preference-based values are read either from the
 * current user's account or from a fresh preferences request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NullGuardEx;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core;
using MeldaRix.Client.Services;
using MeldaRix.Client.Windows.Umt.Core.Extensions;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;

namespace MeldaRix.Client.Windows.Umt.Core.Services
{
    public class MeldaRixDataService : IMeldaRixDataService
    {
        [NotNull]
        protected readonly IAppService AppService;

        [NotNull]
        private readonly IUmtLoggingProvider logger;

        /// <summary>
        /// Policy cache keyed by category, filled only by RefreshPoliciesAsync; each list keeps the
        /// order in which policies came in the feed.
        /// </summary>
        private readonly Dictionary<PolicyCategory, List<Policy>> policies;

        public MeldaRixDataService([CheckNull] IAppService appService, [CheckNull] IUmtLoggingProvider logger)
        {
            this.policies = new Dictionary<PolicyCategory, List<Policy>>();
            this.AppService = appService;
            this.logger = logger;
        }

        public async Task<IEnumerable<IMeldaRixActiveDirectoryUser>> GetClientsAsync()
        {
            var clients = await this.AppService.MeldaRixClient.Accounts.GetClients().ExecuteAsync().ConfigureAwait(continueOnCapturedContext: true);
            this.logger.Report(" - converting clients to local objects ...", Serilog.Events.LogEventLevel.Information);
            // Select is deferred, so ToSfadiUser runs only when the caller enumerates the result,
            // and it runs again on each enumeration.
            return clients.Feed.Select(c => c.ToSfadiUser());
        }

        public async Task<IEnumerable<IMeldaRixActiveDirectoryUser>> GetEmployeesAsync()
        {
            var employees = (await this.AppService.MeldaRixClient.ActiveDirectory.GetEmployees().ExecuteAsync().ConfigureAwait(continueOnCapturedContext: true));
            this.logger.Report(" - converting employees to local objects ...", Serilog.Events.LogEventLevel.Information);
            return employees.Feed.Select(e => e.ToSfadiUser());
        }

        public async Task<IEnumerable<IMeldaRixActiveDirectoryGroup>> GetGroupsAsync()
        {
            var adGroups = await this.AppService.MeldaRixClient.ActiveDirectory.GetGroups().ExecuteAsync().ConfigureAwait(continueOnCapturedContext: true);
            List<ActiveDirectoryGroup> sharedGroups = new List<ActiveDirectoryGroup>();
            this.logger.Report(" - retrieving shared groups details ...", Serilog.Events.LogEventLevel.Information);
            // Each group costs one more request, made one after another; a group is kept only when
            // its fetched IsShared is true, and null counts as not shared.
            foreach (var adGroup in adGroups.Feed)
            {
                var groupUrl = this.AppService.MeldaRixClient.Groups.GetEntityUriFromId(adGroup.Id);
                bool? flag = (await this.AppService.MeldaRixClient.Groups.Get(groupUrl).ExecuteAsync().ConfigureAwait(continueOnCapturedContext: true)).IsShared;
                if (flag.GetValueOrDefault())
                {
                    sharedGroups.Add(adGroup);
                }
            }

            this.logger.Report(" - converting groups to local objects ...", Serilog.Events.LogEventLevel.Information);
            return sharedGroups.Select(g => g.ToSfadiGroup());
        }

        public async Task RefreshPoliciesAsync()
        {
            // The cache is cleared before the request, so while the fetch is pending or after it
            // throws, every lookup sees an empty cache.
            this.policies.Clear();
            var policiesRequest = await this.AppService.MeldaRixClient.Policies.Get().ExecuteAsync().ConfigureAwait(true);
            var policyFeeds = policiesRequest.Feed;

            foreach (var i in policyFeeds)
            {
                // Policies whose category has no enum value are skipped and cannot be found later
                // by any lookup.
                if (i.Category.Enum.HasValue)
                {
                    var cat = i.Category.Enum.Value;
                    // For user-access policies the object fetched from the policy's url is stored
                    // in place of the feed entry; other categories store the feed entry as is.
                    var p = cat == PolicyCategory.UserAccess ? await RetrieveUserAccessPolicy(i) : i;
                    if (this.policies.ContainsKey(cat))
                    {
                        this.policies[cat].Add(p);
                    }
                    else
                    {
                        this.policies[cat] = new List<Policy>() { p };
                    }
                }
            }
        }

        private async Task<UserAccessPolicy> RetrieveUserAccessPolicy([CheckNull] Policy p) => await this.AppService.MeldaRixClient.Policies.Get(p.url).ExecuteAsync().ConfigureAwait(true) as UserAccessPolicy;
        /// <summary>
        /// True only when the account preference flag is set to true; null counts as false.
        /// </summary>
        public bool IsFileAndFolderPolicyCategoryAvailable => this.AppService.CurrentUser.Account.Preferences.IsQuotaLimitAvailable.GetValueOrDefault();

        public IEnumerable<Policy> GetFileAndFolderPolicies()
        {
            List<Policy> policy = null;
            this.policies?.TryGetValue(PolicyCategory.FileAndFolder, out policy);
            // When the category has no entry, for example before the first refresh, an empty
            // sequence is returned instead of null.
            return policy ?? Enumerable.Empty<Policy>();
        }

        public IEnumerable<Policy> GetStoragePolicies()
        {
            List<Policy> policy = null;
            this.policies?.TryGetValue(PolicyCategory.Storage, out policy);
            return policy ?? Enumerable.Empty<Policy>();
        }

        public IEnumerable<Policy> GetUserAccessPolicies()
        {
            List<Policy> policy = null;
            this.policies?.TryGetValue(PolicyCategory.UserAccess, out policy);
            return policy ?? Enumerable.Empty<Policy>();
        }

        /// <summary>
        /// Takes the first policy flagged default, in feed order; null is treated as not default,
        /// and the result is null when none is flagged.
        /// </summary>
        public Policy DefaultUserAccessPolicy => this.GetUserAccessPolicies().FirstOrDefault(p => p.IsDefault.GetValueOrDefault(false));

        public Policy DefaultStoragePolicy => this.GetStoragePolicies().FirstOrDefault(p => p.IsDefault.GetValueOrDefault(false));

        public Policy DefaultFileAndFolderPolicy => this.GetFileAndFolderPolicies().FirstOrDefault(p => p.IsDefault.GetValueOrDefault(false));

        /// <summary>
        /// Ids are matched ignoring case; First throws when no cached list holds the policy, so the
        /// policy must already be in the cache.
        /// </summary>
        public PolicyCategory GetCategory(Policy p) => 
            this.policies.First(kvp => kvp.Value.Exists(i => i.Id.Equals(p.Id, StringComparison.OrdinalIgnoreCase))).Key;

        /// <summary>
        /// Returns the first case-insensitive id match found across all categories, or null when
        /// none matches or the cache is empty.
        /// </summary>
        public Policy GetPolicy(string policyId)
        {
            foreach (var item in this.policies.Values)
            {
                var p = item.Find(x => x.Id.Equals(policyId, StringComparison.OrdinalIgnoreCase));
                if (p != null)
                {
                    return p;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same search as GetPolicy, but returns the name; a missing policy and an empty
        /// cache both give null.
        /// </summary>
        public string GetPolicyName(string policyId)
        {
            foreach (var item in this.policies.Values)
            {
                var p = item.Find(x => x.Id.Equals(policyId, StringComparison.OrdinalIgnoreCase));
                if (p != null)
                {
                    return p.Name;
                }
            }

            return null;
        }

        public async Task<bool> GetIsPbaEnabledAsync()
        {
            // Preferences are fetched again on every call instead of being cached; an unset flag
            // counts as disabled.
            var prefs = await this.AppService.MeldaRixClient.Accounts.GetPreferences().ExecuteAsync().ConfigureAwait(true);
            return prefs.EnablePolicyBasedAdministration.GetValueOrDefault(false);
        }

        /// <summary>
        /// For example, when the flag is true the limit is 10000; when it is false or null, or the
        /// user, account or preferences is null, the limit is 2000.
        /// </summary>
        public int GroupMemberLimit => this.AppService.CurrentUser?.Account?.Preferences?.EnableAsyncDistributionGroupNotifications == true ? 10000 : 2000;
    }
}
