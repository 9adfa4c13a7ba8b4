/*
 * Answers API queries from local services: it works out which entity a query targets and sends it
 * to an item, capability or transfer-queue handler. For any other entity it posts a
 * RequiredToBeOnline offline message and returns null. The entity name comes from the query itself
 * or, failing that, from the third path segment of the composed request URI. Item queries branch
 * on HTTP method and action name into the item service, local file storage or child loading.
 * Transfer-queue queries go to the queue service. The constructor resolves all services from the
 * service locator, so they must be registered before an instance is built.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PCLStorage;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Requests;
using MeldaRix.Client.Sync.Services;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Messages;
using MeldaRix.Client.Core;
using MeldaRix.Client.Sync.AppModel;

namespace MeldaRix.Client.Services
{
    public class EntityQueryProvider : IEntityQueryProvider
    {
        internal IMeldaRixDataClient Client { get; set; }

        public IItemService        ItemsService { get; set; }
        public ICapabilityCacheService CapabilityService { get; set; }
        public ITransferQueueService   TransferQueueService { get; set; }
        public IUserLogService         UserLogService { get; set; }

        /// <summary>
        /// Only Items queries are served here, and their result is discarded. Every other entity,
        /// including an empty one, posts the RequiredToBeOnline message instead. The query must be
        /// a QueryBase, because GetEntityFromQuery dereferences the cast result.
        /// </summary>
        public async Task ExecuteAsync(IQuery query, CancellationToken? token = null)
        {
            var queryBase = query as QueryBase;
            var entity = GetEntityFromQuery(queryBase);
            switch (entity)
            {
                case "Items":
                    await this.ExecuteItemQueryAsync(queryBase).ConfigureAwait(continueOnCapturedContext: AppConfig.ContinueOnCapturedContext);
                    break;
                default:
                    Messenger.Current.Send<OfflineMessage>(new OfflineMessage(OfflineMessageType.RequiredToBeOnline));
                    break;
            }
        }
        
        /// <summary>
        /// Returns the entity the query names directly, or else parses it from the request path.
        /// For a composed path and query of /x/y/Items(42)?a=b, splitting on '/' gives x, y and
        /// Items(42)?a=b. The third piece is cut at "(" and yields Items. With fewer than three
        /// pieces, or no request, the empty or null name from GetEntity is returned unchanged.
        /// </summary>
        protected string GetEntityFromQuery(QueryBase queryBase)
        {
            var entity = queryBase.GetEntity();

            if (string.IsNullOrEmpty(entity))
            {
                var request = ApiRequest.FromQuery(queryBase);
                if (request != null)
                {
                    var pieces = request.GetComposedUri().PathAndQuery.Split(new char[]{'/'},StringSplitOptions.RemoveEmptyEntries);
                    if (pieces.Length > 2)
                    {
                        // "(" is checked before "?" so a key such as (42) is cut off before any
                        // query string. For Capabilities?z=1 the "?" search gives Capabilities,
                        // and a bare segment is kept whole.
                        var end = pieces[2].IndexOf("(", System.StringComparison.OrdinalIgnoreCase);
                        if (end < 0)
                        {
                            end = pieces[2].IndexOf("?", System.StringComparison.OrdinalIgnoreCase);
                            if (end < 0)
                                end = pieces[2].Length;
                        }

                        entity = pieces[2].Substring(0, end);
                    }
                }
            }
                return entity;
        }

        /// <summary>
        /// Stream queries are never served: the offline message is posted and null is returned as
        /// the task itself, not as a completed task.
        /// </summary>
        public Task<Stream> ExecuteAsync(IStreamQuery query, CancellationToken? token = null)
        {
            Messenger.Current.Send<OfflineMessage>(new OfflineMessage(OfflineMessageType.RequiredToBeOnline));

            return null;
        }

        /// <summary>
        /// Dispatch for typed queries. Capabilities and Items results are cast with "as T", so a
        /// result of a different type comes back as null.
        /// </summary>
        public async Task<T> ExecuteAsync<T>(IQuery<T> query, CancellationToken? token = null) where T : class
        {
            var queryBase = query as QueryBase;
            var entity = GetEntityFromQuery(queryBase);

            switch (entity)
            {
                case "Users":
                    {
                        // Only the FavoriteFolders action is answered locally. It reads the
                        // children of the "favorites" id and wraps each item in a FavoriteFolder.
                        var action = queryBase.GetAction();
                        if(action != null && action.ActionName == "FavoriteFolders")
                        {
                            var itemPage = await this.ItemsService.GetChildrenAsync("favorites").ConfigureAwait(continueOnCapturedContext: AppConfig.ContinueOnCapturedContext);

                            return new ODataFeed<FavoriteFolder>()
                            {
                                Feed = itemPage.Feed.Select(x => new FavoriteFolder()
                                {
                                    Folder = x
                                })
                            } as T;
                        }
                    }
                    // Users queries with any other action leave the switch here and return null
                    // without posting the offline message.
                    break;
                case "Capabilities":
                    return await this.ExecuteCapabilitiesQueryAsync(queryBase).ConfigureAwait(continueOnCapturedContext: AppConfig.ContinueOnCapturedContext) as T;
                case "Items":
                    return await this.ExecuteItemQueryAsync(queryBase).ConfigureAwait(continueOnCapturedContext: AppConfig.ContinueOnCapturedContext) as T;
                default:
                    Messenger.Current.Send<OfflineMessage>(new OfflineMessage(OfflineMessageType.RequiredToBeOnline));
                    break;
            }

            return null;
        }
        
        /// <summary>
        /// The data client is stored as given. The four services come from the locator at
        /// construction time, not per query.
        /// </summary>
        public EntityQueryProvider(IMeldaRixDataClient dataClient)
        {
            this.Client = dataClient;
            this.ItemsService = ServiceLocator.Current.GetInstance<IItemService>();
            this.TransferQueueService = ServiceLocator.Current.GetInstance<ITransferQueueService>();
            this.UserLogService = ServiceLocator.Current.GetInstance<IUserLogService>();
            this.CapabilityService = ServiceLocator.Current.GetInstance<ICapabilityCacheService>();
        }
        
        /// <summary>
        /// Read-only dispatch also accepts TransferQueue but has no Users branch, so Users queries
        /// post the offline message here.
        /// </summary>
        public async Task<T> ExecuteAsync<T>(IReadOnlyQuery query) where T : ODataObject
        {
            var queryBase = query as QueryBase;
            var entity = GetEntityFromQuery(queryBase);
            switch (entity)
            {

                case "TransferQueue":
                    return await this.ExecuteTransferQueueQuery(query).ConfigureAwait(continueOnCapturedContext: AppConfig.ContinueOnCapturedContext) as T;
                case "Items":
                    return await this.ExecuteItemQueryAsync(query).ConfigureAwait(continueOnCapturedContext: AppConfig.ContinueOnCapturedContext) as T;
                case "Capabilities":
                    return await this.ExecuteCapabilitiesQueryAsync(query).ConfigureAwait(continueOnCapturedContext: AppConfig.ContinueOnCapturedContext) as T;
                default:
                    Messenger.Current.Send<OfflineMessage>(new OfflineMessage(OfflineMessageType.RequiredToBeOnline));
                    break;
            }

            return null;
        }

        /// <summary>
        /// The HTTP method defaults to get. A get with no action reads entries by id, and the
        /// GetAllAsync action returns all entries. A get with any other action matches none of the
        /// later checks and returns null. Delete returns null after deleting. POST or PATCH passes
        /// the body cast to ITransferQueueItem, which is null for any other body type.
        /// </summary>
        internal async Task<object> ExecuteTransferQueueQuery(IReadOnlyQuery query)
        {
            // GetIds() is rendered as a string, and GetId reduces a full item URL to its bare id.
            var ids = this.GetId(query.GetIds().ToString() ?? string.Empty);

            var action = query.GetAction();

            var actionName = string.Empty;

            if (action != null && !string.IsNullOrEmpty(action.ActionName))
            {
                actionName = action.ActionName;
            }

            var httpMethod = query.HttpMethod ?? "get";

            if (httpMethod.Equals("get", System.StringComparison.OrdinalIgnoreCase))
            {
                if (string.IsNullOrEmpty(actionName))
                {
                    return this.TransferQueueService.Get(ids);
                }
                else if (actionName.Equals("GetAllAsync", System.StringComparison.OrdinalIgnoreCase))
                {
                    return await this.TransferQueueService.GetAllAsync().ConfigureAwait(continueOnCapturedContext: AppConfig.ContinueOnCapturedContext);
                }
            }
            if (httpMethod.Equals("delete", System.StringComparison.OrdinalIgnoreCase))
            {
                await this.TransferQueueService.Delete(ids).ConfigureAwait(continueOnCapturedContext: AppConfig.ContinueOnCapturedContext);
                return null;
            }
            if (httpMethod.Equals("POST", System.StringComparison.OrdinalIgnoreCase) || httpMethod.Equals("PATCH", System.StringComparison.OrdinalIgnoreCase))
            {
                return await this.TransferQueueService.InsertOrUpdate(query.Body as ITransferQueueItem).ConfigureAwait(continueOnCapturedContext: AppConfig.ContinueOnCapturedContext);
            }
            return null;
        }

        /// <summary>
        /// ByPath lookups are not answered locally and return null straight away.
        /// </summary>
        internal async Task<object> ExecuteItemQueryAsync(IReadOnlyQuery query)
        {
            var action = query.GetAction();

            if (action != null && action.ActionName == "ByPath")
            {
                return null;
            }

            var ids = this.GetId(query.GetIds().ToString() ?? String.Empty);
            var actionName = string.Empty;

            if (action != null && !string.IsNullOrEmpty(action.ActionName))
            {
                actionName = action.ActionName;
            }

            var httpMethod = query.HttpMethod ?? "get";

            if (httpMethod.Equals("get", System.StringComparison.OrdinalIgnoreCase))
            {
                    // Every get loads the item first, even for Children and Search. The action
                    // comparisons below are case-sensitive, unlike the method checks.
                    var item = await this.ItemsService.GetAsync(ids).ConfigureAwait(continueOnCapturedContext: AppConfig.ContinueOnCapturedContext);
                    var localItem = item as ILocalItem;
                    if(actionName.Equals("Children"))
                    {
                        // A missing item is replaced by an empty LocalFolder with the requested
                        // id, so the children lookup still runs and the call never dereferences
                        // null.
                        if (item == null)
                        {
                            item = new LocalFolder { Id = ids, IsEmpty = true };
                        }
                        var feed = await this.ItemsService.GetChildrenAsync(item.Id).ConfigureAwait(continueOnCapturedContext: AppConfig.ContinueOnCapturedContext);
                        return feed;
                    }
                    else if (actionName.Equals("Search"))
                    {
                        // First throws if the query string has no "query" key.
                        var queryString = query.GetQueryString().First(x => x.Key.Equals("query")).Value;
                        return await this.ItemsService.SearchAsync(queryString).ConfigureAwait(continueOnCapturedContext: AppConfig.ContinueOnCapturedContext);
                    }
                    else if (actionName.Equals("Download") && localItem != null)
                    {
                            // The permanent local path takes precedence over the temporary one. An
                            // item with neither path yields null instead of a stream.
                            var path = localItem.LocalFilePath ?? localItem.TemporaryLocalFilePath;
                            if (string.IsNullOrEmpty(path))
                            {
                                return null;
                            }
                            // The stream is opened through the app service's local storage on
                            // behalf of its current user.
                            var service = ServiceLocator.Current.GetInstance<IAppService>();

                            var localStorageService = service.LocalStorageService;
                            var currentUser = service.CurrentUser;
                                
                            return await localStorageService.OpenFileStreamForReadAsync(path, currentUser).ConfigureAwait(continueOnCapturedContext: AppConfig.ContinueOnCapturedContext);
                    }
                    else if(query is IReadOnlyODataQuery && (query as IReadOnlyODataQuery).GetExpandProperties().Any(x => x.Contains("Children")))
                    {
                        if (item == null)
                        {
                            item = new LocalFolder { Id = ids, IsEmpty = true };
                        }
                        var feed = await this.ItemsService.GetChildrenAsync(item.Id).ConfigureAwait(continueOnCapturedContext: AppConfig.ContinueOnCapturedContext);
                        var folder = item as Folder;
                        if(folder != null)
                        {
                            folder.Children = feed.Feed;
                        }
                    }
                    // A plain get, or an unmatched get action, returns the loaded item, which may
                    // be null.
                    return item;
            }
            if (httpMethod.Equals("post", System.StringComparison.OrdinalIgnoreCase))
            {
                    var insertItem = query.Body;
                    // The insert and update tasks are awaited, so the caller's result is the
                    // task's value.
                    return await this.ItemsService.InsertAsync(ids, insertItem as Item).ConfigureAwait(continueOnCapturedContext: AppConfig.ContinueOnCapturedContext);
            }
            // Put updates the item at ids with the body cast to Item. A body of any other type
            // reaches UpdateAsync as null.
            if (httpMethod.Equals("put", System.StringComparison.OrdinalIgnoreCase))
            {
                    var updateItem = query.Body;
                    return await this.ItemsService.UpdateAsync(ids, updateItem as Item).ConfigureAwait(continueOnCapturedContext: AppConfig.ContinueOnCapturedContext);
            }
            // Delete awaits removal and returns null, as does any method not matched above.
            if (httpMethod.Equals("delete", System.StringComparison.OrdinalIgnoreCase))
            {
                    await this.ItemsService.DeleteAsync(ids).ConfigureAwait(continueOnCapturedContext: AppConfig.ContinueOnCapturedContext);
                    return null;
            }

            return null;
        }
        
        /// <summary>
        /// The host of the composed URI is the cache key for capabilities, and the provider is
        /// derived from the same URI. The query must convert to a request, because the request is
        /// dereferenced without a check.
        /// </summary>
        internal async Task<object> ExecuteCapabilitiesQueryAsync(IReadOnlyQuery query)
        {

            var request = ApiRequest.FromQuery(query as QueryBase);
            string endpoint = request.GetComposedUri().Host;
            var provider = MeldaRixClient.GetProvider(request.GetComposedUri());
            return await this.CapabilityService.GetCachedCapabilitiesAsync(endpoint, provider).ConfigureAwait(continueOnCapturedContext: AppConfig.ContinueOnCapturedContext);
        }

        /// <summary>
        /// For an absolute URL starting with "http", takes the last path segment, splits it on
        /// parentheses and keeps the last piece. A last segment of Items(abc123) gives abc123, and
        /// a segment without parentheses is returned whole. Anything that is not such a URL is
        /// returned unchanged.
        /// </summary>
        internal string GetId(string id)
        {
            Uri uri;
            if (id.StartsWith("http") && Uri.TryCreate(id, UriKind.Absolute, out uri))
            {
                var pieces = uri.Segments[uri.Segments.Length - 1].Split(new char[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
                return pieces[pieces.Length - 1];
            }
            return id;
        }
    }
}
