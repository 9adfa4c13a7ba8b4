/*
 * Loads a folder and its children from the item service through query builders, then shapes the
 * result for display. FetchAsync is the entry point. It times the navigation and calls LoadFolder,
 * which either fetches the folder and then queries its children feed, or fetches the folder with
 * its children expanded in one query. It then handles share-connect groups, the file box and
 * "allshared", copies the result into the caller's folder if one was given, and rewrites paths for
 * connector items. The expand and select lists are static and shared by every instance, and
 * RegisterItemExpands and RegisterChildrenSelects can extend them. Credential outcomes are
 * recorded in CredentialMessage.
 */
using MeldaRix.Api.Client.Enums;
using System;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Requests;
using MeldaRix.Api.Client.Requests.Filters;
using MeldaRix.Api.Client.Services;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Api.Client.Converters;
using MeldaRix.Client.Core.AppModel;
using System.Linq.Expressions;
using System.Security;
using NullGuardEx;

namespace MeldaRix.Client.Core.Services
{
    /// <summary>
    /// Each instance is tied to one stream URI given at creation. Instances come from Create, since
    /// the constructor is private.
    /// </summary>
    public class FolderFetcher : IFolderFetcher
    {
        /// <summary>
        /// Read in two places: GetCredentialStatus returns Added whenever this is true, and
        /// LoadFolder uses it to decide whether to finish or start the connector account link
        /// timing and events. Create assigns it on every path, including factory-made fetchers.
        /// </summary>
        public bool CredentialsAdded { get; set; }

        /// <summary>
        /// Stays null until SetCredentialStatusMessage runs, either after a load while connected or
        /// on an authentication failure in LoadFolder.
        /// </summary>
        public CredentialStatusMessage CredentialMessage { get; set; }

        private readonly ICoreAppService appService;
        [NotNull]
        private readonly Uri streamUri;

        /// <summary>
        /// Shared mutable list that RegisterItemExpands appends to without removing duplicates.
        /// Joined, it gives "Info,DlpInfo,Redirection,Favorite,Owner,Zone", and each entry prefixed
        /// with "Children/" gives the child expand string.
        /// </summary>
        private static List<string> ItemExpands = new List<string>()
        {
            "Info",
            "DlpInfo",
            "Redirection",
            "Favorite",
            "Owner",
            "Zone"
        };

        /// <summary>
        /// Lazily built joins of ItemExpands. A null value makes the next read of the matching
        /// property rebuild the string, and RegisterItemExpands resets both to null.
        /// </summary>
        private static string itemExpandsString = null;
        private static string childrenExpandsString = null;

        /// <summary>
        /// Selected together with the LockedBy expand when check-out is supported and the query
        /// targets the children feed directly.
        /// </summary>
        private static readonly string[] LockedBySelects = 
        {
            string.Format("{0}/{1}", "LockedBy", "Id"),
            string.Format("{0}/{1}", "LockedBy", "url"),
            string.Format("{0}/{1}", "LockedBy", "Username"),
            string.Format("{0}/{1}", "LockedBy", "Email")
        };

        /// <summary>
        /// Same fields as LockedBySelects, but prefixed with "Children/" for the single query that
        /// expands children on the folder.
        /// </summary>
        private static readonly string[] LockedByChildrenSelects = 
        {
            string.Format("Children/{0}/{1}", "LockedBy", "Id"),
            string.Format("Children/{0}/{1}", "LockedBy", "url"),
            string.Format("Children/{0}/{1}", "LockedBy", "Username"),
            string.Format("Children/{0}/{1}", "LockedBy", "Email")
        };

        /// <summary>
        /// Filled once by the static constructor and used only on the expanded-children query path.
        /// </summary>
        private static readonly HashSet<string> FolderSelects = new HashSet<string>();
        /// <summary>
        /// A set, so repeated registrations of the same select collapse. ExpandedChildrenSelects is
        /// rebuilt from the whole set on each registration.
        /// </summary>
        private static readonly HashSet<string> ChildrenSelects = new HashSet<string>();
        private static IEnumerable<string> ExpandedChildrenSelects = new List<string>(0);

        /// <summary>
        /// When set, Create calls this with the stream URI instead of the private constructor. Only
        /// this class can read it.
        /// </summary>
        public static Func<Uri, IFolderFetcher> FolderFetcherFactory { private get; set; }

        private FolderFetcher(ICoreAppService appService, [NullGuardEx.CheckNull] Uri streamUri, bool credentialsAdded = false)
        {
            if (streamUri == null)
            {
                throw new ArgumentNullException("streamUri", "[NullGuardEx] streamUri is null.");
            }
            this.appService = appService;
            this.streamUri = streamUri;
            this.CredentialsAdded = credentialsAdded;
            this.CredentialMessage = null;
        }

        /// <param name="originalFolder">Folder to be refreshed, or null</param>
        /// <param name="onlyLoadChildFolders">Determines loading children folders only.</param>
        public async Task<Folder> FetchAsync(Folder originalFolder = null, bool onlyLoadChildFolders = false)
        {
            // Load is used when there is nothing to refresh, and Refresh when the caller passes an
            // existing folder.
            var folderBreadcrumb = originalFolder == null ? FolderBreadcrumb.Load : FolderBreadcrumb.Refresh;
            var folder = originalFolder;
            // The timing is disposed at the end of this block, so it covers loading and
            // post-processing but not FixPaths.
            using (var timing = Timing.Start(this.appService.LoggingService, folderBreadcrumb.Breadcrumb))
            {
                this.appService.ReportingService.LeaveBreadcrumb(folderBreadcrumb.Breadcrumb);
                EventTiming folderNavTiming = EventTiming.GetFolderNavTiming(null);
                this.appService.ReportingService.StartTiming(folderNavTiming);

                Folder newFolder = await LoadFolder(folder, onlyLoadChildFolders).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                // An empty AppFolder is LoadFolder's marker that nothing came back. The caller's
                // folder, if any, gets an empty child list and is returned, so with no folder
                // passed the result is null. FixPaths is skipped on this path.
                if (newFolder is AppFolder && ((AppFolder)newFolder).IsEmpty)
                {
                    if (folder != null)
                    {
                        folder.Children = new List<Item>();
                    }
                    this.appService.ReportingService.StopAndSendTiming(folderNavTiming);
                    return folder;
                }

                // Replaces the group's children with those behind its first child's redirection;
                // see DoShareConnectDoubleJumpHackAsync.
                if (newFolder.IsShareConnectGroup())
                {
                    await DoShareConnectDoubleJumpHackAsync(newFolder).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                }

                if (this.appService.ConnectionService.IsConnected()) // set the credential status message for display
                {
                    this.SetCredentialStatusMessage(newFolder, GetCredentialStatus());
                }

                // For the file box, the loaded metadata is overwritten by the values GetBox
                // builds. Since GetBox is given a null home folder, Parent becomes null.
                if (newFolder.IsFileBox())
                {
                    Folder fileBox = FolderFetcher.GetBox(null, appService);
                    newFolder.Info = fileBox.Info;
                    newFolder.StreamID = fileBox.StreamID;
                    newFolder.url = this.appService.MeldaRixClient.Items.GetAlias(ItemAlias.Box);
                    newFolder.Name = fileBox.Name;
                    newFolder.Parent = fileBox.Parent;
                    newFolder.Path = fileBox.Path;
                }
                else if (newFolder.Id == "allshared" && newFolder.Info == null && appService.ConnectionService.IsConnected())
                {
                    var user = appService.CurrentUser;
                    var accountUri = this.appService.MeldaRixClient.Items.GetAlias(this.appService.CurrentUser.Account.Id);

                    try
                    {
                        var info = await this.appService.MeldaRixClient.Items.GetInfo(accountUri).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                        newFolder.Info = info;
                    }
                    catch (ODataException)
                    {
                        // An ODataException falls back to an empty ItemInfo, so the role check
                        // below always has an object to set CanAddFolder on.
                        newFolder.Info = new ItemInfo();
                    }

                    if (user.Roles != null)
                    {
                        if (user.Roles.Any(x => x.Enum.HasValue && x.Enum.Value == UserRole.ShareWithAll))
                        {
                            newFolder.Info.CanAddFolder = true;
                        }
                    }
                }

                // Only locked files are checked against the current user. The file box is then
                // inserted unless this folder is the box itself.
                if (newFolder.Children != null)
                {
                    foreach (var childFile in newFolder.Children.OfType<AppFile>().Where(childFile => childFile.LockedBy != null || childFile.FileLockInfo != null))
                    {
                        childFile.IsCheckedOutByCurrentUser = CoreUtils.IsCheckedOutByCurrentUser(childFile, this.appService.MeldaRixClient, this.appService.CurrentUser);
                    }
                    if (!newFolder.IsFileBox())
                    {
                        InsertFileBox(newFolder);
                    }
                }

                // With no caller folder the new object is returned. Otherwise the caller's
                // instance is updated field by field and returned, so the same object keeps being
                // used.
                if (folder == null)
                {
                    folder = newFolder;
                }
                else
                {
                    folder.Id = newFolder.Id;
                    folder.Info = newFolder.Info;
                    folder.ProgenyEditDate = newFolder.ProgenyEditDate;
                    folder.ExpirationDate = newFolder.ExpirationDate;
                    folder.Description = newFolder.Description;
                    folder.Path = newFolder.Path;
                    folder.ExpirationDays = newFolder.ExpirationDays;
                    folder.FileSizeBytes = newFolder.FileSizeBytes;
                    folder.StreamID = newFolder.StreamID;
                    folder.url = newFolder.url;
                    folder.Children = newFolder.Children;
                    folder.Redirection = newFolder.Redirection;
                    folder.HasRemoteChildren = newFolder.HasRemoteChildren;
                    folder.Zone = newFolder.Zone;

                    // don't update name for rootlevel folders like home folders and start folders
                    if (folder.Info != null && !folder.Info.IsMyHomeFolder.GetValueOrDefault() && !folder.Info.IsMyHomeFolder.GetValueOrDefault() && !folder.Info.IsAStartFolder.GetValueOrDefault())
                    {
                        folder.Name = newFolder.Name;
                    }
                }

                // The navigation timing is labelled with the zone of the returned folder, which
                // may be null.
                folderNavTiming.SetLabel(folder.Zone);
                this.appService.ReportingService.StopAndSendTiming(folderNavTiming);
            }

            // Runs after the timing block and uses the caller's original folder to find the
            // parent. When one was passed, it is the same object as folder.
            this.FixPaths(originalFolder, folder);
            return folder;
        }

        /// <summary>
        /// Rewrites Path for connector groups and connector items, then rebuilds every child's Path
        /// from it. For example, with account id "a1" and a connector group folder, Path becomes
        /// "/root/a1" and each child gets "/root/a1/" plus the folder's item path. Children must be
        /// non-null whenever a path was rewritten.
        /// </summary>
        private void FixPaths(Folder originalFolder, Folder newFolder)
        {
            Constraint.NotNull(() => newFolder.Id);

            bool fixed_parent = false;

            if (newFolder.Id.IsConnectorGroup())
            {
                newFolder.Path = "/root/" + this.appService.CurrentUser?.Account.Id;
                fixed_parent = true;
            }
            else
            {
                // A child of a connector group is placed one level below it, for example
                // "/root/a1/" followed by the parent Id.
                if (originalFolder?.Parent?.Id != null && originalFolder.Parent.Id.IsConnectorGroup())
                {
                    newFolder.Path = string.Format("/root/{0}/{1}", this.appService.CurrentUser?.Account.Id, originalFolder.Parent.Id);
                    fixed_parent = true;
                }
                else if (newFolder.IsConnectorItem() && originalFolder != null)
                {
                    if (originalFolder.Parent?.Path != null)
                    {
                        newFolder.Path = originalFolder.Parent.Path + "/" + ((Folder)originalFolder.Parent).GetPathOfItem();
                        fixed_parent = true;
                    }
                }
            }

            if (fixed_parent)
            {
                var itemPath = newFolder.GetPathOfItem();
                foreach (var child in newFolder.Children)
                {
                    child.Path = string.Format("{0}/{1}", newFolder.Path, itemPath);
                }
            }
        }

        /// <summary>
        /// Uses one of two strategies. When no folder is given, or the folder has remote children,
        /// it resolves the folder and any redirection or link target and then queries that target's
        /// children feed. Otherwise it runs one query on streamUri with children expanded.
        /// Authentication failures set a Failed credential message and are rethrown, and
        /// NotSupportedException is logged and swallowed.
        /// </summary>
        [NotNull]
        private async Task<Folder> LoadFolder(Folder folder, bool onlyLoadChildFolders = false)
        {
            try
            {
                // Starts as streamUri and is replaced by a redirection or link target below.
                var childrenUri = streamUri;
                
                if (folder == null || folder.HasRemoteChildren.GetValueOrDefault())
                {
                    // With no folder this is always true. With a folder it is true only when it
                    // has remote children but neither a redirection URI nor a link to follow.
                    if(ShouldLoadFolder(folder))
                    {

                        // Only Info, Redirection and Zone are expanded here, because the children
                        // come from a separate query below.
                        folder = (Folder)await this.appService.MeldaRixClient.Items
                              .Get(streamUri)
                              .Expand(string.Format("{0},{1},{2}", "Info", "Redirection", "Zone"))
                              .ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                        if (folder == null)
                        {
                            return new AppFolder { IsEmpty = true };
                        }
                    }

                    Constraint.NotNull(() => folder.Id);
                    Constraint.NotNull(() => folder.url);
                    Constraint.NotNull(() => folder.StreamID);

                    bool shouldLoadLinkedFolder = false;
                    // A redirection URI takes precedence over a symbolic link target when both
                    // exist.
                    if (folder.HasRemoteChildren.GetValueOrDefault() && folder.Redirection?.Uri != null)
                    {
                        shouldLoadLinkedFolder = true;
                        childrenUri = folder.Redirection.Uri;
                    }
                    else if (folder is SymbolicLink)
                    {
                        shouldLoadLinkedFolder = true;
                        childrenUri = ((SymbolicLink)folder).Link;
                    }

                    // For a linked target whose provider is not "proxyservice", only the target's
                    // Info is fetched and copied over. If the target is not a Folder, the existing
                    // Info stays.
                    if (shouldLoadLinkedFolder && !string.Equals("proxyservice", folder.GetProvider(), StringComparison.OrdinalIgnoreCase))
                    {
                        var maybeFolder = await this.appService.MeldaRixClient.Items
                            .Get(childrenUri)
                            .Expand("Info")
                            .Select("Info")
                            .ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext) as Folder;
                        if (maybeFolder != null)
                        {
                            folder.Info = maybeFolder.Info;
                        }
                    }

                    Constraint.NotNull(() => childrenUri);

                    // Capabilities are loaded for the URI whose children are queried. They decide
                    // whether the lock and e-signature expands are added.
                    var capabilities = CapabilityFactory.GetInstance(appService, childrenUri);
                    await capabilities.LoadAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                    IQuery<ODataFeed<Item>> query = appService.MeldaRixClient.Items.GetChildren(childrenUri, false);
                    // With expandChildren false, the expands and selects apply to each item in the
                    // children feed.
                    query = AddQueryProperties(query, capabilities, childrenUri, false);

                    // Load only child folders
                    if (onlyLoadChildFolders)
                    {
                        // Children of a connector group are symbolic links, so the type filter
                        // there is SymbolicLink. Elsewhere it is Folder.
                        if (CoreUtils.IsConnectorGroup(childrenUri.ToString()))
                        {
                            query.Filter(new TypeFilter<SymbolicLink>());
                        }
                        else
                        {
                            query.Filter(new TypeFilter<Folder>());
                        }
                    }

                    var results = await query.ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    // A null feed becomes an empty list, so the later passes can always enumerate
                    // Children.
                    folder.Children = results.Feed ?? new List<Item>();
                }
                else
                {
                    Constraint.NotNull(() => childrenUri);

                    var capabilities = CapabilityFactory.GetInstance(appService, childrenUri);
                    await capabilities.LoadAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                    // Single round trip: the folder with Info, Zone and its children expanded,
                    // selected through FolderSelects and the "Children/" selects.
                    IQuery<Item> query = this.appService.MeldaRixClient.Items.Get(childrenUri);
                    query = AddQueryProperties(query, capabilities, childrenUri, true);
                    folder = (Folder)await query.ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                    if (folder == null || ((AppFolder)folder).IsEmpty)
                    {
                        return folder ?? new AppFolder { IsEmpty = true };
                    }

                    Constraint.NotNull(() => folder.Id);
                    Constraint.NotNull(() => folder.url);
                    Constraint.NotNull(() => folder.StreamID);

                    // Each child takes the folder's zone, except under "allshared" or when the
                    // folder has no zone.
                    if (folder.Id != "allshared" && folder.Zone != null)
                    {
                        foreach (var item in folder.Children)
                        {
                            item.Zone = folder.Zone;
                        }
                    }

                    // Load only child folders
                    if (onlyLoadChildFolders)
                    {
                        // This Where is not an IList, so FilterOutBadChildren, which runs next,
                        // copies it into a list.
                        folder.Children = folder.Children.Where(i => i is Folder);
                    }
                }
                // Applies to both branches before any credential reporting.
                FilterOutBadChildren(folder);
            }
            catch (NotSupportedException e)
            {
                appService.LoggingService.Error(e, "Could not load Folder.");
            }
            catch (Exception e)
            {
                // Security exceptions occur when a connector returns a 401. There isn't a good way to 
                // check errors in OfflineSecurityException, so send the event from here.
                if (e is WebAuthenticationException || e is SecurityException)
                {
                    // A placeholder carrying streamUri gives SetCredentialStatusMessage an
                    // endpoint when the failure came before any folder was loaded.
                    if (folder == null)
                    {
                        folder = new Folder { url = this.streamUri };
                    }

                    // For a link into a connector item, a failure after credentials were added
                    // closes the account link timing with Error. A first failure starts the link
                    // flow: it sends the start event and starts the timing that a later load will
                    // stop.
                    if (folder is SymbolicLink && ((SymbolicLink)folder).Link != null && ((SymbolicLink)folder).Link.IsConnectorItem())
                    {
                        if (this.CredentialsAdded)
                        {
                            if (this.appService.ReportingService.StopAndSendTiming(EventTiming.GetConnectorAccountLinkTiming(EventResult.Error)) != null)
                            {
                                this.appService.ReportingService.SendEvent(EventAction.GetConnectorAccountLinkFinish(EventResult.Error));
                            }
                        }
                        else
                        {
                            this.appService.ReportingService.SendEvent(EventAction.GetConnectorAccountLinkStart(folder.GetProvider()));
                            this.appService.ReportingService.StartTiming(EventTiming.GetConnectorAccountLinkTiming(EventResult.Done));
                        }
                    }

                    // The message is recorded before the rethrow below, so callers catching the
                    // exception can read CredentialMessage.
                    this.SetCredentialStatusMessage(folder, CredentialStatus.Failed, e);
                }
                // A bare throw keeps the original exception and its stack trace for all exception
                // types reaching this block.
                throw;
            }
            
            // A successful load of a connector stream after credentials were added closes the link
            // timing with Done. The finish event is sent only when StopAndSendTiming returns a
            // value.
            if (this.CredentialsAdded && this.streamUri.IsConnectorItem())
            {
                if (this.appService.ReportingService.StopAndSendTiming(EventTiming.GetConnectorAccountLinkTiming(EventResult.Done)) != null)
                {
                    this.appService.ReportingService.SendEvent(EventAction.GetConnectorAccountLinkFinish(EventResult.Done));
                }
            }

            return Constraint.NotNull(() => folder);
        }

        /// <summary>
        /// With expandChildren true, for example, the expand is
        /// "Info,Zone,Children,Children/Info,Children/DlpInfo,…" and the selects are FolderSelects
        /// plus the "Children/" selects. With false it is the plain ItemExpandsString and
        /// ChildrenSelects. Each capability-dependent expand gets the same "Children/" prefix
        /// choice. Builder calls are chained by reassigning query.
        /// </summary>
        protected IQuery<T> AddQueryProperties<T>(IQuery<T> query, CapabilityService capabilities, Uri folderUri, bool expandChildren)
            where T : ODataObject
        {
            if (expandChildren)
            {
                query = query.Expand(string.Format("{0},{1},{2},{3}", "Info", "Zone", "Children", ChildrenExpandsString));
                query = query.Select(FolderSelects);
                query = query.Select(ExpandedChildrenSelects);
            }
            else
            {
                query = query.Expand(ItemExpandsString);
                query = query.Select(ChildrenSelects);
            }

            if (capabilities.SupportsCheckOut())
            {
                query = query.Expand(expandChildren ? "Children/LockedBy" : "LockedBy");
                query = query.Select(expandChildren ? LockedByChildrenSelects : LockedBySelects);
            }

            if (capabilities.SupportsFileLock())
            {
                query = query.Expand(expandChildren ? "Children/FileLockInfo" : "FileLockInfo");
            }

            if (capabilities.SupportsBelbeTix())
            {
                query = query.Expand(expandChildren ? "Children/ESignatureDocument" : "ESignatureDocument");
            }

            return query;
        }

        /// <summary>
        /// Appends to the shared list and clears both cached strings. Because of that, queries
        /// built afterwards, on any instance, include the new expands.
        /// </summary>
        public static void RegisterItemExpands([NotNull] IEnumerable<string> expands)
        {
            ItemExpands.AddRange(expands);
            itemExpandsString = childrenExpandsString = null;
        }

        internal static string ItemExpandsString
        {
            // Joined on first read and reused until the next RegisterItemExpands.
            get { return itemExpandsString ?? (itemExpandsString = string.Join(",", ItemExpands)); }
        }

        private static string ChildrenExpandsString
        {
            // For example, "Info" and "Zone" become "Children/Info,Children/Zone". This is used
            // for the expanded-children query and for the share-connect fetch.
            get { return childrenExpandsString ?? (childrenExpandsString = string.Join(",", ItemExpands.Select(i => "Children/" + i).ToList())); }
        }

        /// <summary>
        /// Runs once before any static member is used. It fills FolderSelects, where "*" selects
        /// every top-level property, and registers the default child selects through the same
        /// method external callers use.
        /// </summary>
        static FolderFetcher()
        {
            FolderSelects.AddRange(new[]
                {
                    "*",
                    string.Format("{0}/*", "Info"),
                    string.Format("{0}/*", "Redirection"),
                    string.Format("{0}/*", "Parent"),
                    string.Format("{0}/{1}", "Creator", "Id"),
                    string.Format("{0}/{1}", "Owner", "Id"),
                    string.Format("{0}/*", "Zone"),
                });

            RegisterChildrenSelects(new[]
                {
                     "Id",
                     "url",
                     "Account",
                     "CreationDate",
                     "CreatorFirstName",
                     "CreatorLastName",
                     "CreatorNameShort",
                     "Description",
                     "ExpirationDate",
                     "ExpirationDays",
                     "FileName",
                     "FileSizeBytes",
                     "HasMultipleVersions",
                     "Name",
                     "Path",
                     "PreviewStatus",
                     "ProgenyEditDate",
                     "StreamID",
                     string.Format("{0}/{1}", "Favorite", "url"),
                     "AssociatedFolderTemplateID",
                     string.Format("{0}/{1}", "Parent", "StreamID"),
                     string.Format("{0}/{1}", "Parent", "Id"),
                     string.Format("{0}/{1}", "Owner", "Id"),
                     string.Format("{0}/{1}", "Zone", "ZoneType"),
                     string.Format("{0}/{1}", "Zone", "ZoneServices"),
                     string.Format("{0}/{1}", "Zone", "IsHIPAAZone"),
                     string.Format("{0}/*", "FileLockInfo"),
                     "Hash",
                     "VirusStatus",
                     string.Format("{0}/{1}", "DlpInfo", "Status"),
                     "FileCount",
                     "HasRemoteChildren",
                     string.Format("{0}/{1}", "Redirection", "Uri"),
                     string.Format("{0}/{1}", "Info", "CanAddFolder"),
                     string.Format("{0}/{1}", "Info", "CanAddNode"),
                     string.Format("{0}/{1}", "Info", "CanCreateRequestList"),
                     string.Format("{0}/{1}", "Info", "CanDeleteCurrentItem"),
                     string.Format("{0}/{1}", "Info", "CanDeleteChildItems"),
                     string.Format("{0}/{1}", "Info", "CanDownload"),
                     string.Format("{0}/{1}", "Info", "CanManagePermissions"),
                     string.Format("{0}/{1}", "Info", "CanSend"),
                     string.Format("{0}/{1}", "Info", "CanUpload"),
                     string.Format("{0}/{1}", "Info", "CanView"),
                     string.Format("{0}/{1}", "Info", "IsPassthrough"),
                     string.Format("{0}/{1}", "Info", "IsAStartFolder"),
                     string.Format("{0}/{1}", "Info", "IsAHomeFolder"),
                     string.Format("{0}/{1}", "Info", "IsMyFolders"),
                     string.Format("{0}/{1}", "Info", "IsMyHomeFolder"),
                     string.Format("{0}/{1}", "Info", "IsSharedFolder"),
                     "Link",
                     "Uri"
                });
        }

        /// <summary>
        /// Adds to the set and rebuilds the prefixed list from every entry, not just the new ones,
        /// so both stay in step.
        /// </summary>
        public static void RegisterChildrenSelects(IEnumerable<string> selects)
        {
            ChildrenSelects.AddRange(selects);
            ExpandedChildrenSelects = ChildrenSelects.Select(i => "Children/" + i).ToList();
        }

        /// <summary>
        /// Empties both lists. Later queries then add no child-level selects until more are
        /// registered.
        /// </summary>
        public static void ClearChildrenSelects()
        {
            ChildrenSelects.Clear();
            ExpandedChildrenSelects = new List<string>(0);
        }

        /// <summary>
        /// Walks backwards so that RemoveAt never shifts an index still to be visited. When
        /// Children is already an IList, that list is modified in place.
        /// </summary>
        private void FilterOutBadChildren(Folder folder)
        {
            var children = folder.Children as IList<Item> ?? folder.Children.ToList();

            for (int i = children.Count - 1; i >= 0; i--)
            {
                Constraint.NotNull(children[i].Id, "Child Id");

                // Connector groups are dropped when there is no config, or when no entry in
                // SupportedConnectors equals the Id ignoring case. A "*" entry keeps every
                // connector group.
                if (children[i].Id.IsConnectorGroup())
                {
                    if (this.appService.Config == null)
                    {
                        children.RemoveAt(i);
                        continue;
                    }
                    else if (!this.appService.Config.SupportedConnectors.Any(c => c == "*" || c.Equals(children[i].Id, StringComparison.OrdinalIgnoreCase)))
                    {
                            children.RemoveAt(i);
                            continue;
                    }
                }

                try
                {
                    // Only the exception matters here. A FileName that makes Path.GetExtension
                    // throw ArgumentException removes the child, while a null FileName does not
                    // throw.
                    System.IO.Path.GetExtension(children[i].FileName);
                }
                catch (ArgumentException)
                {
                    children.RemoveAt(i);
                    continue;
                }
            }

            folder.Children = children;
        }

        /// <summary>
        /// Uses the folder's endpoint, falling back to the client BaseUri, and throws only when
        /// both are null. Each call replaces CredentialMessage.
        /// </summary>
        internal void SetCredentialStatusMessage(Folder folder, CredentialStatus status, Exception exception = null)
        {
            var uri = folder.GetEndpointUri() ?? this.appService.MeldaRixClient.BaseUri;
            if (uri == null)
            {
                throw new InvalidOperationException(string.Format("Uri was null. Could not create {0}", "CredentialStatusMessage"));
            }

            this.CredentialMessage = CoreUtils.CreateCredentialStatusMessage(this.appService.MeldaRixClient,
                this.appService.CurrentUser, uri, status, exception, folder.Id);
        }

        /// <summary>
        /// Clears the group's Path and looks only at the first child. If that child is a Folder
        /// with remote children and a redirection URI, the target is fetched with children expanded
        /// and its children replace the group's. Every resulting child then gets the path
        /// "/c-shareconnect", even if the fetch returned no children and the originals were kept.
        /// </summary>
        private async Task DoShareConnectDoubleJumpHackAsync([NullGuardEx.CheckNull] Folder folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder", "[NullGuardEx] folder is null.");
            }

            folder.Path = null;

            var childrenList = folder.Children.ToList();

            if (childrenList.Count > 0)
            {
                var firstFolder = childrenList[0] as Folder;
                if (firstFolder != null && firstFolder.HasRemoteChildren.GetValueOrDefault() && firstFolder.Redirection?.Uri != null)
                {
                    var childrenUri = firstFolder.Redirection.Uri;

                    Constraint.NotNull(() => childrenUri);

                    var maybeFolder =
                        (Folder)
                            await this.appService.MeldaRixClient.Items.Get(childrenUri)
                                .Expand(
                                    string.Format("{0},{1},{2},{3}", "Info", "Zone",
                                        "Children", FolderFetcher.ChildrenExpandsString))
                                .ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                    if (maybeFolder?.Children != null)
                    {
                        folder.Children = maybeFolder.Children;
                    }

                    foreach (var item in folder.Children)
                    {
                        item.Path = "/c-shareconnect";
                    }
                }
            }
        }

        /// <summary>
        /// Returns Added when CredentialsAdded is set. It also returns Added when the client has no
        /// credentials for streamUri and the provider is neither a personal cloud nor an Office 365
        /// connector. Every other case yields Successful.
        /// </summary>
        private CredentialStatus GetCredentialStatus()
        {
            var provider = MeldaRixClient.GetProvider(this.streamUri);

            if (!(this.appService.MeldaRixClient.HasCredentials(this.streamUri, string.Empty) || Providers.IsPersonalCloudConnector(provider) || Providers.IsOffice365Connector(provider)) || this.CredentialsAdded)
            {
                return CredentialStatus.Added;
            }

            return CredentialStatus.Successful;
        }

        /// <summary>
        /// Only users with the ManageAllFolder role get the box. It is inserted at index 0 of the
        /// user's own home folder, or of the all-shared folder when the account's EnableHomeFolders
        /// is not true, which includes null. The second case needs the account and its preferences
        /// to be present.
        /// </summary>
        private void InsertFileBox(Folder folder)
        {
            var user = this.appService.CurrentUser;

            if (!(user != null && user.Roles != null && user.Roles.Any(x => x.Enum.HasValue && x.Enum.Value == UserRole.ManageAllFolder)))
            {
                return;
            }

            bool insertFileBox = false;
            if (folder.Info != null)
            {
                if (folder.Info.IsMyHomeFolder == true)
                {
                    insertFileBox = true;
                }
            }
            
            if (folder.IsAllShared() && user.Account != null && user.Account.Preferences != null)
            {
                if (user.Account.Preferences.EnableHomeFolders != true)
                {
                    insertFileBox = true;
                }
            }

            if (insertFileBox)
            {
                var children = folder.Children.ToList();
                children.Insert(0, GetBox(folder, this.appService));
                folder.Children = children;
            }
        }

        /// <summary>
        /// Decides whether the folder record itself must be fetched before its children can be
        /// queried.
        /// </summary>
        private bool ShouldLoadFolder(Folder folder)
        {
            if (folder == null)
            {
                return true;
            }
            if (!folder.HasRemoteChildren.GetValueOrDefault(false))
            {
                return false;
            }
            if (folder.Redirection?.Uri != null)
            {
                return false;
            }
            if (folder is SymbolicLink && ((SymbolicLink)folder).Link != null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the file box locally with fixed Id, StreamID "box" and Path "/box" rather than
        /// loading it. ExpirationDays comes from account preferences, so 30 stays 30, while -1,
        /// null or missing preferences give 180. CurrentUser must be non-null.
        /// </summary>
        public static Folder GetBox(Folder homeFolder, ICoreAppService appService)
        {
            var box = (Folder)ODataFactory.GetInstance().Create("Folder");
            box.Name = CoreAppResources.Current.Folder_FileBox;
            box.FileName = CoreAppResources.Current.Folder_FileBox;
            box.Parent = homeFolder;
            box.Info = new ItemInfo
            {
                CanDeleteChildItems = true,
                CanDownload = true,
                CanManagePermissions = false,
                CanEditFolderOpts = false,
                CanSend = true,
                CanView = true,
                CanUpload = true,
            };
            box.Id = "box";
            box.url = appService.MeldaRixClient.Items.GetAlias(ItemAlias.Box);
            box.Path = "/box";
            box.StreamID = "box";

            if (appService.CurrentUser.Account?.Preferences != null)
            {
                var expirationDays = appService.CurrentUser.Account.Preferences.ExpirationDays;
                if (expirationDays == null || expirationDays.Value == -1)
                    box.ExpirationDays = 180;
                else
                    box.ExpirationDays = expirationDays;
            }
            else
            {
                box.ExpirationDays = 180;
            }
            return box;
        }

        /// <summary>
        /// Only a parentId equal to "favorites", ignoring case, triggers a fetch of the item with
        /// Parent expanded. The result is the real parent Id, or "favorites" again if none is
        /// found. Any other value, including null, is returned unchanged.
        /// </summary>
        public static async Task<string> GetParentIdForFavoriteItem([NullGuardEx.CheckNull] Uri itemUri, string parentId, ICoreAppService appService)
        {
            if (itemUri == null)
            {
                throw new ArgumentNullException("itemUri", "[NullGuardEx] itemUri is null.");
            }

            if (string.Equals("favorites", parentId, StringComparison.OrdinalIgnoreCase))
            {
                var item = await appService.MeldaRixClient.Items.Get(itemUri)
                    .Expand("Parent")
                    .ExecuteAsync();
                return item?.Parent?.Id ?? parentId;
            }

            return parentId;
        }

        /// <summary>
        /// The factory path skips the constructor's null check on streamUri, but still applies
        /// credentialsAdded to the fetcher it returns.
        /// </summary>
        public static IFolderFetcher Create(ICoreAppService appService, [NotNull] Uri streamUri, bool credentialsAdded = false)
        {
            if (FolderFetcherFactory == null)
            {
                return new FolderFetcher(appService, streamUri, credentialsAdded);
            }

            var fetcher = FolderFetcherFactory(streamUri);
            fetcher.CredentialsAdded = credentialsAdded;
            return fetcher;
        }
    }
}
