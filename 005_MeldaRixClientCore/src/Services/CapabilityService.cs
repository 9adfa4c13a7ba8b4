/*
 * Answers whether a server object supports given operations, using capability lists cached per
 * host and provider in a static dictionary shared by every instance. LoadAsync must run before any
 * Supports query, since each query calls EnsureIsLoaded and throws otherwise. LoadAsync fetches
 * capabilities over the client only when the cache entry for the object's key is empty and a
 * connection exists. Fetched capabilities replace that cache entry through AddCapabilities, keyed
 * by GetProviderKey. Copy and move checks first look for a scoped "from" capability and match its
 * allowed hosts and providers against the destination Uri, and fall back to the plain capability
 * when it is absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.Exceptions;
using Capability = MeldaRix.Api.Client.Models.Capability;
using CapabilityName = MeldaRix.Api.Client.Models.CapabilityName;
using Folder = MeldaRix.Api.Client.Models.Folder;
using Output = MeldaRix.Api.Client.Models.Output;
using SymbolicLink = MeldaRix.Api.Client.Models.SymbolicLink;
using MeldaRixClient = MeldaRix.Api.Client.MeldaRixClient;
using IMeldaRixClient = MeldaRix.Api.Client.IMeldaRixClient;
using System.Collections.Generic;
using MeldaRix.Api.Client.Requests;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Extensions;

namespace MeldaRix.Client.Core.Services
{
    public class CapabilityService
    {
        /// <summary>
        /// Shared cache keyed by GetProviderKey, which is host followed by provider. Several
        /// methods create it lazily, so it may be null until first use. Because it is static,
        /// entries loaded by one instance are seen by all instances.
        /// </summary>
        public static Dictionary<string, Dictionary<CapabilityName, Capability>> Capabilities { get; set; }

        /// <summary>
        /// True once a nonempty cached entry exists or LoadAsync has been called; the constructor
        /// sets it when the cache already holds capabilities for the key.
        /// </summary>
        public virtual bool IsLoaded { get; protected set; }
        public ODataObject SourceObject { get; }

        private readonly ICoreAppService appService;
        /// <summary>
        /// Returned by LoadAsync when no fetch is needed.
        /// </summary>
        private static readonly Task CompletedLoadTask = Task.FromResult(0);
        /// <summary>
        /// Appended to the scoped hosts list when the source is the proxy service and pass-through
        /// folders are included.
        /// </summary>
        private static readonly string[] SFProvider = {"sf"};

        public CapabilityService(ICoreAppService appService, ODataObject sourceObject)
        {
            this.appService = appService;
            SourceObject = sourceObject;
            // GetCapabilities also inserts an empty cache entry for the key if none exists, so
            // constructing an instance changes the shared cache.
            IsLoaded = GetCapabilities(sourceObject).Count > 0;
        }

        /// <summary>
        /// Starts a fetch only when the cached entry is empty and the connection service reports a
        /// connection; otherwise it returns an already finished task. IsLoaded becomes true before
        /// the returned task completes, so callers must await it to see fetched capabilities.
        /// Offline, queries then see an empty set and return false.
        /// </summary>
        [Interceptor]
        public virtual Task LoadAsync()
        {
            var result = CompletedLoadTask;
            if (GetCapabilities(SourceObject).Count == 0 && appService.ConnectionService.IsConnected())
            {
                result = InnerLoadAsync();
            }
            else
            {
                if (Capabilities == null)
                {
                    Capabilities = new Dictionary<string, Dictionary<CapabilityName, Capability>>();
                }
            }

            IsLoaded = true;
            return result;
        }

        /// <summary>
        /// Fetches the capability feed for the source object and stores it under its provider key.
        /// Failures are reported through the reporting service and never rethrown, so awaiting
        /// LoadAsync does not fail on a bad request.
        /// </summary>
        [Interceptor]
        protected async Task InnerLoadAsync()
        {
            // Without a provider there is no cache key to store under, so the object is reported
            // and nothing is fetched.
            if (CoreUtils.GetProvider(SourceObject) == null)
            {
                appService.ReportingService.HandledException(new NoProviderException(SourceObject.url), false, null);
                return;
            }

            try
            {
                var feed = await GetCapabilitiesQuery(SourceObject, appService.MeldaRixClient)
                    .ExecuteAsync()
                    .ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                // A null feed leaves any existing entry for this key untouched.
                if (feed.Feed != null)
                {
                    // Capabilities whose name is not a known enum value are dropped; a duplicate
                    // known name would make ToDictionary throw, which the catch below reports
                    // without touching other providers' entries.
                    AddCapabilities(SourceObject,
                        feed.Feed.Where(x => x.Name.Enum.HasValue).ToDictionary(x => x.Name.Enum.Value));
                }
                else if (Capabilities == null)
                {
                    Capabilities = new Dictionary<string, Dictionary<CapabilityName, Capability>>();
                }
            }
            catch (Exception ex)
            {
                // a rest request failed for some reason; fallback to empty results return to the consumer
                appService.ReportingService.HandledException(ex, false, null);
                if (Capabilities == null)
                {
                    Capabilities = new Dictionary<string, Dictionary<CapabilityName, Capability>>();
                }
            }
        }

        public Uri GetObjectUri()
        {
            return SourceObject.url;
        }

        /// <summary>
        /// True when either the share-send template or the send link capability is present.
        /// </summary>
        [Obsolete("Use SupportsShareSend or SupportsGetSendLink instead.")]
        public virtual bool SupportsSharing()
        {
            EnsureIsLoaded();

            var caps = GetCapabilities(SourceObject);
            return caps.ContainsKey(CapabilityName.ShareSendCapabilityUriTemplate) ||
                   caps.ContainsKey(CapabilityName.GetSendLink);
        }

        public virtual bool SupportsSharingSend()
        {
            EnsureIsLoaded();

            var caps = GetCapabilities(SourceObject);
            return caps.ContainsKey(CapabilityName.ShareSource);
        }

        public virtual bool SupportsSharingRequest()
        {
            EnsureIsLoaded();

            var caps = GetCapabilities(SourceObject);
            return caps.ContainsKey(CapabilityName.ShareTarget);
        }

        public virtual bool SupportsGetSendLink()
        {
            EnsureIsLoaded();

            var caps = GetCapabilities(SourceObject);
            return caps.ContainsKey(CapabilityName.SendLink);
        }

        public virtual bool SupportsDirectSendLink()
        {
            EnsureIsLoaded();

            var caps = GetCapabilities(SourceObject);
            return caps.ContainsKey(CapabilityName.ShareSend);
        }

        public virtual bool SupportsGetRequestLink()
        {
            EnsureIsLoaded();

            var caps = GetCapabilities(SourceObject);
            return caps.ContainsKey(CapabilityName.RequestLink);
        }

        /// <summary>
        /// Both CheckOut and Download must be present.
        /// </summary>
        public virtual bool SupportsCheckOut()
        {
            EnsureIsLoaded();

            var caps = GetCapabilities(SourceObject);
            return caps.ContainsKey(CapabilityName.CheckOut) &&
                   caps.ContainsKey(CapabilityName.Download);
        }

        /// <summary>
        /// Unlike SupportsCopy, no extra provider restriction is applied when the plain Move
        /// capability is used as the fallback.
        /// </summary>
        public virtual bool SupportsMove(Uri destination = null, bool includePassthroughFolders = false)
        {
            bool usedFallback;
            // move is allowed to behave differently that it's relatives copy and delete
            return SupportsScopedCapability(CapabilityName.MoveFrom, CapabilityName.Move, out usedFallback, destination, includePassthroughFolders);
        }

        public virtual bool SupportsDescription()
        {
            EnsureIsLoaded();

            var caps = GetCapabilities(SourceObject);
            return caps.ContainsKey(CapabilityName.Description);
        }

        public virtual bool SupportsNote()
        {
            EnsureIsLoaded();

            var caps = GetCapabilities(SourceObject);
            return caps.ContainsKey(CapabilityName.Note);
        }

        /// <summary>
        /// With no target, the presence of the Favorites capability is enough. If the capability
        /// lists no data types, only real folders qualify; symbolic links count as folders here but
        /// are excluded. Otherwise the target passes if any listed type name matches its runtime
        /// type, with Folder again excluding symbolic links. Unknown names never match.
        /// </summary>
        public virtual bool SupportsFavorites(ODataObject target = null)
        {
            EnsureIsLoaded();

            Capability capability;
            if (GetCapabilities(SourceObject).TryGetValue(CapabilityName.Favorites, out capability))
            {
                if (target == null)
                {
                    return true;
                }

                if (capability.SupportedDataTypes.IsNullOrEmpty())
                {
                    return target is Folder && !(target is SymbolicLink);
                }

                return capability.SupportedDataTypes.Any(i =>
                {
                    switch (i)
                    {
                        case "Folder":
                            var targetFolder = target as Folder;
                            if (targetFolder != null)
                            {
                                return !(targetFolder is SymbolicLink);
                            }
                            // A non-folder target falls through to false for this entry, so Any
                            // moves on to the next name.
                            break;

                        case "SymbolicLink":
                            return target is SymbolicLink;
                        case "Link":
                            return target is Link;
                        case "Note":
                            return target is Api.Client.Models.Note;
                        case "File":
                            return target is Api.Client.Models.File;
                    }

                    return false;
                });
            }

            return false;
        }

        public virtual bool SupportsFileLock()
        {
            EnsureIsLoaded();

            var caps = GetCapabilities(SourceObject);
            return caps.ContainsKey(CapabilityName.BeginFileLock) || caps.ContainsKey(CapabilityName.FileLock);
        }

        public virtual bool SupportsBelbeTix()
        {
            EnsureIsLoaded();

            var caps = GetCapabilities(SourceObject);
            return caps.ContainsKey(CapabilityName.SigningForms) || caps.ContainsKey(CapabilityName.SigningFormsV2);
        }

        public virtual bool SupportsBulkDelete()
        {
            EnsureIsLoaded();

            var caps = GetCapabilities(SourceObject);
            return caps.ContainsKey(CapabilityName.DeleteList);
        }

        public virtual bool SupportsUpload()
        {
            EnsureIsLoaded();

            var caps = GetCapabilities(SourceObject);
            return caps.ContainsKey(CapabilityName.Upload) || caps.ContainsKey(CapabilityName.SMaidUpload);
        }

        public virtual bool SupportsWorkflows()
        {
            EnsureIsLoaded();

            var caps = GetCapabilities(SourceObject);
            return caps.ContainsKey(CapabilityName.WorkflowInitiationBin);
        }

        public virtual bool SupportsRename()
        {
            EnsureIsLoaded();

            var caps = GetCapabilities(SourceObject);
            return caps.ContainsKey(CapabilityName.Rename);
        }

        /// <summary>
        /// When CopyFrom is missing and plain Copy is used, copies from the sf provider, a personal
        /// cloud connector or an Office 365 connector are allowed only into sf destinations. For
        /// example, a source on sf and a destination on proxyservice returns false. With no
        /// destination, or from any other provider, the fallback result stands.
        /// </summary>
        public virtual bool SupportsCopy(Uri destination = null, bool includePassthroughFolders = false)
        {
            bool usedFallback;
            var supports = SupportsScopedCapability(CapabilityName.CopyFrom, CapabilityName.Copy, out usedFallback, destination, includePassthroughFolders);
            if (supports && usedFallback)
            {
                if (destination == null)
                {
                    return true;
                }

                var src = CoreUtils.GetProvider(SourceObject);
                var dest = MeldaRixClient.GetProvider(destination);
                // copying from MeldaRix provider to any OData provider except MeldaRix is not possible
                if (EqualsIgnoreCase(src, "sf") ||
                    Providers.IsPersonalCloudConnector(src) || Providers.IsOffice365Connector(src))
                {
                    // From MeldaRix, a personal cloud connector or an Office 365 connector,
                    // copying is only allowed into MeldaRix itself.
                    return EqualsIgnoreCase(dest, "sf");
                }
            }

            return supports;
        }

        /// <summary>
        /// Sets usedFallback to true only when the scoped capability is absent, and then answers
        /// from the fallback capability alone. A scoped capability with no host list, or a call
        /// with no destination, counts as supported without any scope check.
        /// </summary>
        private bool SupportsScopedCapability(CapabilityName scoped, CapabilityName fallback, out bool usedFallback,
            Uri destination = null, bool includePassthroughFolders = false)
        {
            usedFallback = false;
            EnsureIsLoaded();

            // try to get the "X From" version of the capability which is the check we want to make (@scoped fallback)
            var caps = GetCapabilities(SourceObject);
            Capability capability;
            // return right away if we didn't actually scope
            if (!caps.TryGetValue(scoped, out capability))
            {
                // fallback to the old version
                usedFallback = true;
                return caps.ContainsKey(fallback);
            }

            if (capability.ScopedHostsAndProviders == null || destination == null)
            {
                return true;
            }

            return ContainsDestination(capability, SourceObject.url, destination, includePassthroughFolders);
        }

        /// <summary>
        /// Matches the destination against the scoped hosts and providers. An entry can be "self"
        /// (same scheme, host and provider as the source), "sf" (the destination provider is sf),
        /// or a prefix of the destination Uri string. Pass-through folders add special cases:
        /// favorites ids and custom group ids always match, and connector group ids are matched by
        /// provider only.
        /// </summary>
        private bool ContainsDestination(Capability capability, Uri source, [NotNull]Uri destination, bool includePassthroughFolders = false)
        {
            var sourceProvider = MeldaRixClient.GetProvider(source);
            var sourceKey = $"{source.Scheme}://{source.Host}/{sourceProvider}";
            // try to get the id from the destination and exit out if we don't see one
            var destinationId = CoreUtils.ParseIdFromUri(destination.ToString());
            var destinationProvider = MeldaRixClient.GetProvider(destination);
            if (destinationId == null)
            {
                appService.LoggingService.Error(
                    $"Could not parse id from '{destination}' for capability '{capability.Name}'");
                return false;
            }

            // if the id is a special folder id favorites or sf_group then they are the destination
            // this has to be on these two ids because one is a constant even for people and the other matches all groups
            // any id changes around these will have to account for includePassthroughFolders
            if (includePassthroughFolders)
            {
                if (EqualsIgnoreCase(destinationId, "favorites") ||
                    ConnectorGroups.IsCustomGroup(destinationId)) // allows anything from sf_group.*
                {
                    return true;
                }
            }

            // add sf providers to the list if the source is the proxy service
            IEnumerable<string> hostsAndProviders = capability.ScopedHostsAndProviders;
            if (includePassthroughFolders && EqualsIgnoreCase(sourceProvider, "proxyservice"))
            {
                // The proxy service fronts MeldaRix, so MeldaRix destinations are also allowed
                // from it.
                hostsAndProviders = hostsAndProviders.Concat(SFProvider);
            }

            // are we allowing links from our connector group to the top level folder?
            if (includePassthroughFolders && CoreUtils.IsConnectorGroup(destinationId))
            {
                // The provider is taken from the id without its first two characters, replacing
                // the provider parsed from the Uri.
                destinationProvider = destinationId.Substring(2);

                foreach (var hostOrProvider in hostsAndProviders)
                {
                    // MeldaRix is not a connector group provider, so "sf" cannot match here.
                    if (hostOrProvider == "sf")
                    {
                        continue;
                    }

                    if (hostOrProvider == "self")
                    {
                        if (!EqualsIgnoreCase(sourceProvider, destinationProvider)) continue;
                        return true;
                    }
                    else
                    {
                        Uri uri;
                        // Entries that are not absolute Uris are skipped; an absolute one matches
                        // through the provider parsed from it.
                        if (!Uri.TryCreate(hostOrProvider, UriKind.Absolute, out uri)) continue;
                        if (!EqualsIgnoreCase(MeldaRixClient.GetProvider(uri), destinationProvider)) continue;
                        return true;
                    }
                }

                return false;
            }

            // Compared with sourceKey for "self"; both keys use the provider parsed from their own
            // Uri.
            var destinationKey = $"{destination.Scheme}://{destination.Host}/{destinationProvider}";

            foreach (var hostOrProvider in hostsAndProviders)
            {
                if (hostOrProvider == "self" && sourceKey == destinationKey)
                {
                    return true;
                }

                if (hostOrProvider == "sf" && EqualsIgnoreCase(destinationProvider, "sf"))
                {
                    return true;
                }

                // The prefix match runs on the full Uri string and is case sensitive, so an entry
                // given as a host Uri covers every path below it.
                if (destination.ToString().StartsWith(hostOrProvider))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool EqualsIgnoreCase(string s1, string s2)
        {
            return string.Equals(s1, s2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Guards every capability query by throwing InvalidOperationException until IsLoaded is
        /// true.
        /// </summary>
        private void EnsureIsLoaded()
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException("You must call LoadAsync first");
            }
        }

        /// <summary>
        /// Picks the base Uri for the capability query. A folder with remote children and a
        /// redirection uses the redirection Uri, a symbolic link uses its link target, and anything
        /// else uses its own url. The redirection check comes first, so a symbolic link that has a
        /// redirection uses the redirection.
        /// </summary>
        private static IQuery<ODataFeed<Capability>> GetCapabilitiesQuery(ODataObject oDataObject,
            IMeldaRixClient meldaRixClient)
        {
            var folder = oDataObject as Folder;

            // we want have to redirect any query that involves remote children
            var query = meldaRixClient.Capabilities.Get();
            if (folder != null)
            {
                if (folder.HasRemoteChildren == true && folder.Redirection != null)
                {
                    return query.WithBaseUri(folder.Redirection.Uri);
                }
                if (folder is SymbolicLink)
                {
                    return query.WithBaseUri((folder as SymbolicLink).Link);
                }
            }
            return query.WithBaseUri(oDataObject.url);
        }

        /// <summary>
        /// Never returns null. An object without a provider gets a fresh empty dictionary that is
        /// not cached, and a missing key gets an empty entry added to the cache. Changes to a
        /// returned cached dictionary change the shared entry.
        /// </summary>
        public static Dictionary<CapabilityName, Capability> GetCapabilities(ODataObject oDataObject)
        {
            var key = GetProviderKey(oDataObject);
            if (key == null)
            {
                return new Dictionary<CapabilityName, Capability>(); // can't do anything useful
            }

            if (Capabilities == null)
            {
                Capabilities = new Dictionary<string, Dictionary<CapabilityName, Capability>>();
            }

            Dictionary<CapabilityName, Capability> value;
            if (!Capabilities.TryGetValue(key, out value))
            {
                // start empty
                Capabilities.Add(key, value = new Dictionary<CapabilityName, Capability>());
            }

            return value;
        }

        /// <summary>
        /// Replaces the entry for the object's key rather than merging into it; objects without a
        /// provider are ignored.
        /// </summary>
        public static void AddCapabilities(ODataObject oDataObject,
            Dictionary<CapabilityName, Capability> capabilities)
        {
            var key = GetProviderKey(oDataObject);
            if (key == null)
            {
                return; // can't do anything useful
            }

            if (Capabilities == null)
            {
                Capabilities = new Dictionary<string, Dictionary<CapabilityName, Capability>>();
            }

            Capabilities[key] = capabilities;
        }

        /// <summary>
        /// The key is the endpoint host, or the object's url host when no endpoint Uri is found,
        /// followed directly by the provider with no separator; host h1 and provider sf give h1sf.
        /// Returns null when no provider is found.
        /// </summary>
        private static string GetProviderKey(ODataObject oDataObject)
        {
            var provider = CoreUtils.GetProvider(oDataObject);
            if (provider == null)
            {
                return null; // can't do anything useful
            }


            return (CoreUtils.GetEndpointUri(oDataObject)?.Host ?? oDataObject.url.Host) + provider;
        }
    }
}
