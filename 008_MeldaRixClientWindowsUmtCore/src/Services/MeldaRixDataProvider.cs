using NullGuardEx;
using MeldaRix.Client.Core;
using MeldaRix.Client.ViewModels;
using MeldaRix.Lorroro;
using MeldaRix.Client.Windows.Umt.Core.Analytics;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using MeldaRix.Lorroro;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using MeldaRix.Client.Windows.Umt.Core.Actions;
using Serilog.Events;
using Newtonsoft.Json;

namespace MeldaRix.Client.Windows.Umt.Core.Services
{
    /// <summary>
    /// Caches service employees, clients and groups and the lookup maps built from them. IsValid is
    /// set true only by a full config refresh or a full group refresh and goes false on any clear.
    /// </summary>
    public sealed class MeldaRixDataProvider : IMeldaRixDataProvider
    {
        [NotNull]
        private readonly IMeldaRixApiWrapper api;

        [NotNull]
        private readonly IUmtLoggingProvider logger;

        private IMeldaRixDataService dataService;

        [NotNull]
        private HashSet<IMeldaRixActiveDirectoryUser> linkedUsers;

        [NotNull]
        private readonly List<IMeldaRixActiveDirectoryUser> employees = new List<IMeldaRixActiveDirectoryUser>();

        [NotNull]
        private readonly List<IMeldaRixActiveDirectoryUser> clients = new List<IMeldaRixActiveDirectoryUser>();

        /// <summary>
        /// Each instance has its own maps, created in the constructor. Clearing employees empties
        /// only this instance's maps.
        /// </summary>
        private Dictionary<string, IMeldaRixActiveDirectoryUser> userIdMap;
        private Dictionary<string, IMeldaRixActiveDirectoryUser> userEmailMap;

        [NotNull]
        private readonly List<IMeldaRixActiveDirectoryGroup> groups = new List<IMeldaRixActiveDirectoryGroup>();

        /// <summary>
        /// Create a new instance of this MeldaRix data provider
        /// </summary>
        /// <param name="api">the <see cref="IMeldaRixApiWrapper"/> instance to utilize for all MeldaRix calls</param>
        /// <param name="logger">the <see cref="IUmtLoggingProvider"/> instance for reporting progress and errors</param>
        /// <exception cref="System.ArgumentNullException">thrown if <paramref name="api"/> is null </exception>
        public MeldaRixDataProvider([CheckNull] IMeldaRixApiWrapper api, [CheckNull] IUmtLoggingProvider logger)
        {
            if (api == null)
            {
                throw new ArgumentNullException(nameof(api), "[NullGuardEx] api is null.");
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger), "[NullGuardEx] logger is null.");
            }

            // Starts invalid until a refresh completes. ClearAll below also sets this.
            IsValid = false;

            this.api = api;
            this.logger = logger;

            // ClearAll runs before the maps are created. ClearEmployees reaches them only through
            // null-conditional calls, so this order does not throw.
            ClearAll();

            userEmailMap = new Dictionary<string, IMeldaRixActiveDirectoryUser>();
            userIdMap = new Dictionary<string, IMeldaRixActiveDirectoryUser>();

            // A login change empties every cache, so data from one account never stays cached for
            // the next.
            this.api.LoginChanged += Api_LoginChanged;
        }

        /// <summary>
        /// Resolved lazily on first use rather than in the constructor.
        /// </summary>
        public IMeldaRixDataService DataService => dataService ?? (dataService = ServiceLocator.Current.GetInstance<IMeldaRixDataService>());
        /// <summary>
        /// Checks if the current state of all MeldaRix user and group data is valid and up to date
        /// </summary>
        public bool IsValid { get; private set; }

        private void Api_LoginChanged(object sender, EventArgs e)
        {
            ClearAll();
        }

        /// <summary>
        /// Resets all user and group data.  Forces a complete refresh of all MeldaRix data upon the next action
        /// </summary>
        public void ClearAll()
        {
            IsValid = false;

            ClearGroups();
            ClearEmployees();
            ClearClients();
        }

        #region Refresh All Functionality

        /// <summary>
        /// Force a complete refresh of all MeldaRix user and group data
        /// </summary>
        public async Task RefreshAllAsync()
        {
            // The config refresh is synchronous and runs first. If it throws, no policies or
            // accounts are fetched.
            RefreshUmtConfig();
            
            await DataService.RefreshPoliciesAsync();
            // Employees must load before groups, because RefreshGroups resolves member IDs against
            // the employee and client lists.
            await RefreshEmployees();
            // Clients add to the same email and ID maps that employees filled, so on a duplicate
            // key the employee entry is kept.
            await RefreshClients();
            await RefreshGroups();
        }
        #endregion

        #region UMT Configuration


        private UmtConfig umtConfig;
        public UmtConfig UmtConfig
        {
            get { return umtConfig; }
            private set { umtConfig = value; }
        }

        public void RefreshUmtConfig()
        {
            IsValid = false;
            try
            {
                var c = new GetUmtConfigApiCall(api, Globals.UmtConfigKey);
                
                if (c.Send())
                {
                    //Good configuration found
                    this.UmtConfig = c.UmtConfig.FromJson();
                    // FromJson can yield null on unparsable JSON. Replacing it with an empty
                    // domain array keeps the Domains.FirstOrDefault call below from failing.
                    if (this.UmtConfig == null)
                    {
                        //Got a bad json result... create a new configuration
                        logger.Report(new GenericConfigChangeLogEntry("Could not parse UMT Configuration. Creating new blank configuration."));
                        this.UmtConfig = new UmtConfig();
                        this.UmtConfig.Domains = new DomainConfig[0];
                    }

                    logger.Report($"MeldaRix configuration successfully refreshed. Got {this.UmtConfig.Domains.FirstOrDefault()?.Rules?.Length} rules");
                }
                else if (c.IsConfigNotFoundError())
                {
                    //Not found.. create a new configuration
                    logger.Report(new GenericConfigChangeLogEntry("Could not find existing UMT Configuration. Creating new blank configuration."));
                    // Unlike the unparsable case, Domains is not set here, so it keeps whatever
                    // default UmtConfig gives it.
                    this.UmtConfig = new UmtConfig();
                }
                else
                {
                    throw c.Error;
                }

                IsValid = true;
            }
            catch (Exception ex)
            {
                // Every failure, including the rethrown API error, reaches the caller wrapped, and
                // IsValid stays false.
                throw new Exception("Error Refreshing UMT Config", ex);
            }
        }

        public void SaveUmtConfig(string configjson)
        {
            try
            {
                var c = new PutUmtConfigApiCall(api, configjson, Globals.UmtConfigKey);

                logger.Report("Updating sf-api with new configuration information");

                if (c.Send())
                {
                    // The stored config is replaced with what the service sends back, not the JSON
                    // the caller passed in.
                    UmtConfig = c.UmtConfig.FromJson();
                }
                else
                {
                    logger.Report($"Failed on sending new UMT config: {c.Error}");
                    throw c.Error;
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Error Refreshing UMT Config", exception);
            }
        }

        #endregion

        #region UMT Config - Global-level Link Reset

        /// <summary>
        /// Gets the current state of the UMT configuration link reset mode status
        /// </summary>
        public GlobalLinkResetModeStatus GetLinkResetModeStatus()
        {
            try
            {
                var apiCall = new GetUmtGlobalResetModeConfigApiCall(api);

                if (!apiCall.Send())
                {
                    //V1 - if not found, just assume link reset mode is off
                    if (apiCall.IsConfigNotFoundError())
                    {
                        // A missing reset-mode setting counts as disabled rather than as an error.
                        return new GlobalLinkResetModeStatus() {IsEnabled = false};
                    }

                    throw apiCall.Error;
                }

                return JsonConvert.DeserializeObject<GlobalLinkResetModeStatus>(apiCall.ResetModeStatus);
            }
            catch (Exception exception)
            {
                throw new Exception("Error Refreshing UMT Config", exception);
            }
        }

        /// <summary>
        /// Updates the global-level status for UMT to indicate AD-MeldaRix link resets are to be performed this tool instance.
        /// This forces all other UMT instances cancel and prevent actions while this tool instance is performing link resets. 
        /// </summary>
        public void UpdateLinkResetModeStatus(bool isInLinkResetMode)
        {
            // The machine name records which instance turned link reset mode on. A failure to read
            // it falls back to a placeholder so the update still goes out.
            string machineName;

            try
            {
                machineName = Environment.MachineName;
            }
            catch
            {
                machineName = "<UNKNOWN>";
            }

            try
            {
                // Timestamps are UTC, so instances in different time zones record comparable
                // update times.
                var status = new GlobalLinkResetModeStatus()
                {
                    IsEnabled = isInLinkResetMode,
                    UpdatedDate = DateTime.UtcNow,
                    UpdatedFromMachineName = machineName
                };

                var apiCall = new UpdateUmtGlobalResetModeConfigApiCall(api, status);
                if (!apiCall.Send())
                {
                    throw apiCall.Error;
                }
            }
            catch (Exception exception)
            {
                throw new Exception("Error Refreshing UMT Config", exception);
            }
        }
        #endregion

        #region Users

        /// <summary>
        /// Gets the list of MeldaRix Users who have already been linked to their corresponding Active Directory Users
        /// </summary>
        public IEnumerable<IMeldaRixActiveDirectoryUser> LinkedUsers => linkedUsers;

        /// <summary>
        /// Gets the list of MeldaRix Users who sre Employees (aka, not External a.k.a not clients, aka not external)
        /// </summary>
        public IEnumerable<IMeldaRixActiveDirectoryUser> Employees => employees;

        private void ClearEmployees()
        {
            IsValid = false;

            // The maps and linkedUsers can be null during construction, hence the null-conditional
            // calls.
            userEmailMap?.Clear();
            userIdMap?.Clear();
            linkedUsers?.Clear();
            employees.Clear();
        }

        private async Task RefreshEmployees()
        {
            logger.Report("Refreshing MeldaRix Employees ...");
            ClearEmployees();

            try
            {
                employees.AddRange(await DataService.GetEmployeesAsync());

                logger.Report(" - selecting Linked employee users ...");
                // Linked means the account has an Sfadi link and is not disabled. An unknown
                // disabled state, a null IsDisabled, counts as enabled.
                linkedUsers = new HashSet<IMeldaRixActiveDirectoryUser>
                    (employees.Where(u => (u.HasSfadiLink && !u.IsDisabled.GetValueOrDefault())));

                logger.Report(" - mapping Employee user emails ...");
                MapUserEmailAndId(employees);

                Analytics.Analytics.ReportAnalyticsEvent(EventCategory.Account, EventAction.Account_RefreshEmployees, null, (uint?) employees.Count);

                logger.Report($"{employees.Count:N0} employees (finished)");
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Error Refreshing Employees.", ex);
            }
        }

        /// <summary>
        /// Gets a collection of MeldaRix "Client Contacts" ; not users but simple MeldaRix Contact accounts
        /// </summary>
        public IEnumerable<IMeldaRixActiveDirectoryUser> Clients => clients;

        private void ClearClients()
        {
            IsValid = false;
            clients.Clear();
        }

        private async Task RefreshClients()
        {
            logger.Report("Refreshing MeldaRix Client Users ...");
            ClearClients();

            try
            {
                clients.AddRange(await DataService.GetClientsAsync());

                logger.Report($" - mapping client user emails ...");
                MapUserEmailAndId(clients);

                Analytics.Analytics.ReportAnalyticsEvent(EventCategory.Account, EventAction.Account_RefreshClients, null, (uint?) clients.Count);

                logger.Report($"{clients.Count:N0} client users (finished)");
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Error Refreshing Clients.", ex);
            }
        }

        #region User Match Finding

        /// <summary>
        /// Find a MeldaRix User object by its unique identifier
        /// </summary>
        /// <param name="adId">The ID (aka - unique identifier) to look up</param>
        /// <param name="alreadyNormalized">optional - Flag indicating if the passed value is already normalized. </param>
        /// <returns>MeldaRixUser - The User having the given AD GUID or Null if not found</returns>
        public IMeldaRixActiveDirectoryUser FindUserMatchById(string adId, bool alreadyNormalized = false)
        {
            // Keys are lower-cased, so lookups ignore case. A null or blank ID becomes the empty
            // key, which MapUserEmailAndId never adds, so it finds nothing.
            var key = String.IsNullOrWhiteSpace(adId)
                ? String.Empty
                : alreadyNormalized
                    ? adId
                    : adId.ToLowerInvariant();

            return userIdMap.ContainsKey(key)
                ? userIdMap[key]
                : null;
        }

        /// <summary>
        /// Find the MeldaRix user matching the owner of the given Active Directory object
        /// </summary>
        /// <param name="desired">The object to lookup the MeldaRix User for</param>
        /// <returns>MeldaRixUser - The User having the given AD GUID or Email Address if found.  Null if not found</returns>
        public IMeldaRixActiveDirectoryUser FindUserMatchByIdOrEmail([CheckNull] IMeldaRixActiveDirectoryUser desired)
        {
            if (desired == null)
            {
                throw new ArgumentNullException(nameof(desired), "[NullGuardEx] desired is null.");
            }

            // Throws if ADGuid is null. The ID is tried before any email.
            var needle = desired.ADGuid.ToLowerInvariant();

            if (userIdMap.ContainsKey(needle))
            {
                return userIdMap[needle];
            }

            // The list of addresses takes precedence. PrimaryEmail is consulted only when the list
            // is null, not when it is empty.
            if (desired.EmailAddressList != null)
            {
                // Try all Email Addresses of the target ADUser object
                foreach (string email in desired.EmailAddressList)
                {
                    // The first address found in the map decides the result, and later addresses
                    // are never tried.
                    var needle2 = email.ToLowerInvariant();
                    if (userEmailMap.ContainsKey(needle2))
                    {
                        var match = userEmailMap[needle2];
                        // An email hit is accepted only if that account is unlinked or linked to
                        // this same GUID. Otherwise null is returned, so an email match cannot
                        // take over another user's link.
                        if (String.IsNullOrWhiteSpace(match.ADGuid) || match.ADGuid.ToLowerInvariant().Equals(needle))
                        {
                            return match;
                        }
                        else
                        {
                            // Two or more users, one unlinked user with matching email, but a linked user (different user) with a matching ADGuid...
                            return null;
                        }
                    }
                }
            }
            else if (!String.IsNullOrEmpty(desired.PrimaryEmail))
            {
                // use primary email, if Email Address List is missing
                var needle2 = desired.PrimaryEmail.ToLowerInvariant();
                if (userEmailMap.ContainsKey(needle2))
                {
                    var match = userEmailMap[needle2];
                    if (String.IsNullOrWhiteSpace(match.ADGuid) || match.ADGuid.ToLowerInvariant().Equals(needle))
                    {
                        return match;
                    }
                    else
                    {
                        // Two or more users, one unlinked user with matching email, but a linked user (different user) with a matching ADGuid...
                        return null;
                    }
                }
            }

            // Not Found.
            return null;
        }

        /// <summary>
        /// Find the MeldaRix user matching the given Active Directory user account object
        /// </summary>
        /// <param name="adUser">The user object to lookup the MeldaRix User for</param>
        /// <returns>MeldaRixUser - The User having the given AD GUID or Email Address if found.  Null if not found</returns>
        public IMeldaRixActiveDirectoryUser FindUserMatchByIdOrEmail([CheckNull] IUser adUser)
        {
            if (adUser == null)
            {
                throw new ArgumentNullException(nameof(adUser), "[NullGuardEx] adUser is null.");
            }

            // Unlike the overload above, an email hit here is returned without checking the
            // matched account's ADGuid.
            var needle = adUser.ID.ToLowerInvariant();

            // Try to match by unique ID (the AD GUID)
            if (userIdMap.ContainsKey(needle))
            {
                return userIdMap[needle];
            }

            // Try to match by primary email
            var needle2 = adUser.Email == null
                ? String.Empty
                : adUser.Email.ToLowerInvariant();
            if (!String.IsNullOrWhiteSpace(needle2) && userEmailMap.ContainsKey(needle2))
            {
                return userEmailMap[needle2];
            }

            // Not Found.
            return null;
        }

        /// <summary>
        /// Find the MeldaRix user object matching the given email address
        /// </summary>
        /// <param name="email">Email address to find the user object linked to</param>
        /// <param name="user">[returned] the matching user, if found</param>
        /// <returns>true if a match is found, and the user param contains the found user.
        /// false if no match is found</returns>
        public bool TryFindMatchByEmail([CheckNull] string email, out IMeldaRixActiveDirectoryUser user)
        {
            if (email == null)
            {
                throw new ArgumentNullException(nameof(email), "[NullGuardEx] email is null.");
            }

            var needle = email.ToLowerInvariant();
            // Returns false for an empty or unknown address. No ID fallback is tried.
            return userEmailMap.TryGetValue(needle, out user);
        }
        #endregion

        /// <summary>
        /// The first account to claim a GUID or email keeps it. Later duplicates are only traced,
        /// not added. Blank GUIDs and blank addresses are skipped.
        /// </summary>
        private void MapUserEmailAndId([CheckNull] IEnumerable<IMeldaRixActiveDirectoryUser> users)
        {
            if (users == null)
            {
                throw new ArgumentNullException(nameof(users), "[NullGuardEx] users is null.");
            }

            foreach (var user in users)
            {
                if (!String.IsNullOrWhiteSpace(user.ADGuid))
                {
                    var key = user.ADGuid.ToLowerInvariant();
                    if (userIdMap.ContainsKey(key))
                    {
                        Trace.WriteLine("** MeldaRix User with duplicate AD Guid:  " + user.SafeDescription + "  [ " + key + " ]");
                    }
                    else
                    {
                        userIdMap.Add(key, user);
                    }
                }

                // PrimaryEmail is mapped only when EmailAddressList is null. When a list exists,
                // the primary address is assumed to be in it.
                if (user.EmailAddressList == null)
                {
                    // No email address list...
                    if (String.IsNullOrWhiteSpace(user.PrimaryEmail))
                    {
                        Trace.WriteLine("** MeldaRix User with no Email Address List or Primary Email:  " + user.SafeDescription);
                    }
                    else
                    {
                        var key = user.PrimaryEmail.ToLowerInvariant();
                        if (userEmailMap.ContainsKey(key))
                        {
                            Trace.WriteLine("** MeldaRix User with duplicate Primary Email:  " + user.SafeDescription);
                        }
                        else
                        {
                            userEmailMap.Add(key, user);
                        }
                    }
                }
                else
                {
                    // Use the Email Address List
                    foreach (var email in user.EmailAddressList)
                    {
                        if (String.IsNullOrWhiteSpace(email))
                        {
                            continue;
                        }

                        var key = email.ToLowerInvariant();
                        if (userEmailMap.ContainsKey(key))
                        {
                            Trace.WriteLine("** MeldaRix User with duplicate Email address:  " + user.SafeDescription);
                        }
                        else
                        {
                            userEmailMap.Add(key, user);
                        }
                    }
                }
            }
        }

        #endregion

        #region Groups

        /// <summary>
        /// Gets the collection of "Groups" in MeldaRix (note: simulated groups in MeldaRix UMT from Active Directory)
        /// </summary>
        public IEnumerable<IMeldaRixActiveDirectoryGroup> Groups => groups;

        /// <summary>
        /// Reset the groups collection and mark the MeldaRixDataProvider as invalid
        /// </summary>
        private void ClearGroups()
        {
            IsValid = false;
            groups.Clear();
        }

        private async Task RefreshGroups()
        {
            logger.Report("Refreshing MeldaRix Groups ...");
            ClearGroups();

            try
            {
                groups.AddRange(await DataService.GetGroupsAsync());

                logger.Report(" - filling group member emails ...");

                // Fill group member emails
                var userLookup =
                    employees.Union(clients)
                        .ToDictionary(u => u.UserId.ToLowerInvariant(), u => u);

                // Each group's lists are touched only by its own iteration, and userLookup is only
                // read, so the parallel loop does not share writes.
                Parallel.ForEach(
                    groups,
                    (g) =>
                    {
                        g.MemberEmails.Clear();
                        // This only pre-sizes the list. Member IDs with no matching account are
                        // dropped, so MemberEmails can be shorter than MeldaRixMemberIds.
                        g.MemberEmails.Capacity = g.MeldaRixMemberIds.Capacity;
                        foreach (var id in g.MeldaRixMemberIds.Select(id => id.ToLowerInvariant()))
                        {
                            if (userLookup.TryGetValue(id, out IMeldaRixActiveDirectoryUser user))
                            {
                                g.MemberEmails.Add(user.PrimaryEmail);
                            }
                        }
                    });

                Analytics.Analytics.ReportAnalyticsEvent(EventCategory.Account, EventAction.Account_RefreshGroups, null, (uint?) groups.Count);

                logger.Report($"{groups.Count:N0} groups (finished)");

                // A full refresh ends here, so valid status depends on groups being refreshed
                // last.
                IsValid = true;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Error Refreshing Groups.", ex);
            }
        }

        #endregion
    }
}
