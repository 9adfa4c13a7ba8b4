/*
 * Queries are routed either to the inherited online execution path or to a local entity query
 * provider, depending on an IsOnline flag that follows connection-change events. Before each
 * execution the client logs in once if the app started offline and has since come online.
 * Authentication failures from these calls are broadcast as a credential status message and then
 * rethrown. Typed queries also merge online results with local item data and save capabilities
 * fetched online. The constructor merges the required client capabilities into the configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Requests;
using MeldaRix.Client.Core.Actions;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Exceptions;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Core.Models;
using MeldaRix.Client.Core.Services.Connection;
using MeldaRix.Client.Extensions;
using MeldaRix.Client.Sync.AppModel;
using MeldaRix.Client.Sync.Services;
using MeldaRix.Client.ViewModels;
using Configuration = MeldaRix.Api.Client.Configuration;

namespace MeldaRix.Client.Services
{
	public class MeldaRixDataClient : InternalMeldaRixClient, IMeldaRixDataClient
	{
		/// <summary>
		/// Keys match case-insensitively. When a configuration has no capabilities, this dictionary
		/// itself is assigned to it, not a copy. Changes made through that configuration therefore
		/// land in this shared static map.
		/// </summary>
		private static IDictionary<string, IEnumerable<ClientCapability>> DefaultClientCapabilities =
			new Dictionary<string, IEnumerable<ClientCapability>>(StringComparer.OrdinalIgnoreCase)
			{
				{"sf", new[]{ClientCapability.UploadDirect, ClientCapability.ReadMultipleMetadata, ClientCapability.ReadItemCanDelete }},
				{"proxyservice", new[] { ClientCapability.UploadDirect}}
			};

		public IEntityQueryProvider EntityQueryProvider { get; set; }

		public bool IsOfflineLogin { get; set; }

		protected IConnectionService ConnectionService { get; set; }

		public MeldaRixDataClient(
			string baseUri,
			Configuration configuration,
			IConnectionService connectionService)
			: base(baseUri, configuration)
		{
			// The provider is given this client. Offline branches and local merges below all go
			// through it.
			EntityQueryProvider = new EntityQueryProvider(this);
			ConnectionService = connectionService;
			// IsOnline stays false, the field default, until the first connection event arrives.
			// Until then every query takes its offline branch.
			ConnectionService.ConnectionChanged += ConnectionedChanged;
			AddRequiredClientCapabilities();
		}


		/// <summary>
		/// Ensures the configuration holds at least the default capabilities for both keys. Sets
		/// the caller already supplied are kept and unioned. For example, a configured sf set of
		/// {X} becomes {X, UploadDirect, ReadMultipleMetadata, ReadItemCanDelete}, and the HashSet
		/// collapses duplicates.
		/// </summary>
		private void AddRequiredClientCapabilities()
		{
			if (Configuration == null)
			{
				Configuration = Configuration.Default();
			}

			if (Configuration.ClientCapabilities == null)
			{
				Configuration.ClientCapabilities = DefaultClientCapabilities;
				return;
			}

			var defaultSfCapabilities = DefaultClientCapabilities["sf"];
			var defaultProxyServiceCapabilities = DefaultClientCapabilities["proxyservice"];
			IEnumerable<ClientCapability> sfCapabilities;
			if (Configuration.ClientCapabilities.TryGetValue("sf", out sfCapabilities))
			{
				sfCapabilities = new HashSet<ClientCapability>(sfCapabilities.Concat(defaultSfCapabilities));
			}
			else
			{
				sfCapabilities = defaultSfCapabilities;
			}
			IEnumerable<ClientCapability> proxyServiceCapabilities;
			if (Configuration.ClientCapabilities.TryGetValue("proxyservice", out proxyServiceCapabilities))
			{
				proxyServiceCapabilities = new HashSet<ClientCapability>(proxyServiceCapabilities.Concat(defaultProxyServiceCapabilities));
			}
			else
			{
				proxyServiceCapabilities = defaultProxyServiceCapabilities;
			}
			// Only these two keys are overwritten. Any other keys in the configured dictionary are
			// left as they were.
			Configuration.ClientCapabilities["sf"] = sfCapabilities;
			Configuration.ClientCapabilities["proxyservice"] = proxyServiceCapabilities;
		}

		private void ConnectionedChanged(object sender, ConnectionChangedEventArgs connectionChangedEventArgs)
		{
			IsOnline = connectionChangedEventArgs.IsConnected;
		}

		private readonly object sessionCheckLock = new object();
		/// <summary>
		/// Every ExecuteAsync overload calls this first. The lock makes the test-and-clear of
		/// IsOfflineLogin atomic, so only one concurrent caller goes on to log in. Other callers
		/// return at once, even while that login is still running. The flag is cleared before the
		/// login, so a failed login is not retried on later calls.
		/// </summary>
		private async Task CheckSessionAsync()
		{
			lock (sessionCheckLock)
			{
				// Only login if this is the first time we are attempting to go online
				// after launching within an offline launch
				if (IsOnline && IsOfflineLogin)
				{
					IsOfflineLogin = false;
				}
				else
				{
					return;
				}
			}

			// The login runs outside the lock because an await cannot occur inside a lock block.
			var app = ServiceLocator.Current.GetInstance<ILoginService>();
			var result =
				await new SafeAction<bool>(() => app.LoginAsync((ILocalUser)ServiceLocator.Current.GetInstance<IAppService>().CurrentUser));

			// A login that throws (Success false) or returns false both surface as a
			// MeldaRixException. The wrapped exception is null in the second case.
			if (!result.Success || !result.Result)
			{
				throw new MeldaRixException("Could not re-authenticate after starting in offline mode.", result.Exception);
			}
		}

		/// <summary>
		/// Used as an exception filter. Missing metadata gives null, which counts as not expected
		/// to throw. Only WebAuthenticationException and SecurityException qualify.
		/// </summary>
		private bool ShouldSendCredentialStatusMessage(QueryBase query, Exception ex)
		{
			bool? isExpectedToThrow = query.Metadata?.IsExpectedToThrow;
			return isExpectedToThrow != true && (ex is WebAuthenticationException || ex is SecurityException);
		}

		private void HandleAuthError(QueryBase query, Exception ex)
		{
			// The zone URI is the first id value if it parses as an absolute URI. Otherwise it
			// falls back to the query's base URI, then to the client's BaseUri.
			Uri zoneUri = query.GetBaseUri();
			var idValue = query.GetIds().FirstOrDefault()?.Value;
			// A failed TryCreate sets zoneUri to null. That is why the fallback reassigns it
			// rather than keeping the value from the line above.
			if (idValue == null || !Uri.TryCreate(idValue, UriKind.Absolute, out zoneUri))
			{
				zoneUri = (query.GetBaseUri() ?? BaseUri);
			}

			if (zoneUri == null)
			{
				// This is raised from inside the caller's catch block. It propagates in place of
				// the authentication error, so the rethrow is never reached.
				throw new InvalidOperationException(string.Format("Uri was null. Could not create {0}", "CredentialStatusMessage"));
			}
			var credentialStatusMessage = CoreUtils.CreateCredentialStatusMessage(
							this,
							ServiceLocator.Current.GetInstance<IAppService>().CurrentUser,
							zoneUri,
							CredentialStatus.ReAuthenticate,
							ex);
			Messenger.Current.Send(credentialStatusMessage);
		}

		[NotNull]
		public override async Task ExecuteAsync(IQuery query, CancellationToken token = new CancellationToken())
		{
			// The untyped overload returns no value. Offline, it hands the query to the local
			// provider without any authentication handling.
			await CheckSessionAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
			if (IsOnline)
			{
				try
				{
					await base.ExecuteAsync(query, token).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
				}
				catch (Exception e) when (ShouldSendCredentialStatusMessage(query as QueryBase, e))
				{
					HandleAuthError(query as QueryBase, e);
					throw;
				}
			}
			else
			{
				await EntityQueryProvider.ExecuteAsync(query, token).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
			}
		}

		/// <summary>
		/// Unlike the untyped overload, the authentication filter here wraps every branch of
		/// InnerExecuteAsync, including the offline ones.
		/// </summary>
		[NotNull]
		public override async Task<T> ExecuteAsync<T>(IQuery<T> query, CancellationToken token = new CancellationToken())
		{
			await CheckSessionAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

			try
			{
				return await InnerExecuteAsync(query, token).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
			}
			catch (Exception e) when (ShouldSendCredentialStatusMessage(query as QueryBase, e))
			{
				HandleAuthError(query as QueryBase, e);
				throw;
			}
		}

		[NotNull]
		private async Task<T> InnerExecuteAsync<T>(IQuery<T> query, CancellationToken token = new CancellationToken())
			where T : class
		{
			// Branch order matters. Search requests are tested first, so an item search is never
			// merged with local data.
			var apiRequest = ApiRequest.FromQuery(query as QueryBase);
			T value;

			//Search requests have no full metadata values
			if (apiRequest.IsSearchRequest())
			{
				var onlineValue = default(T);
				if (IsOnline)
				{
					onlineValue = await (base.ExecuteAsync(query, token)).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
				}
				else
				{
					onlineValue = await EntityQueryProvider.ExecuteAsync(query, token).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
				}
				value = onlineValue;
			}
			//Does this query need to be merged with local data for items etc?
			else if (apiRequest.IsItemsRequest() && IsOnline && apiRequest.HttpMethod != null && apiRequest.HttpMethod.Equals("get", StringComparison.OrdinalIgnoreCase))
			{
				// Both tasks start before any await, so the local and online queries run
				// concurrently. WhenAll makes the Result reads non-blocking, and it throws if
				// either task faults.
				var offlineTask = EntityQueryProvider.ExecuteAsync<T>(query, token);
				var onlineTask = base.ExecuteAsync<T>(query, token);
				await Task.WhenAll(onlineTask, offlineTask).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
				var onlineValue = await EntityQueryProvider.ItemsService.MergeResults(offlineTask.Result, onlineTask.Result).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
				value = onlineValue;
			}
			else if (apiRequest.IsFavoritesRequest() && IsOnline && apiRequest.HttpMethod != null && apiRequest.HttpMethod.Equals("get", StringComparison.OrdinalIgnoreCase))
			{
				// Favorite folders come from the online path, and local items from the "favorites"
				// children. Each folder whose Id matches a local item gets that item's local data
				// copied onto it.
				var favoritesOfflineTask = (Task<T>)(base.ExecuteAsync(query, token));
				var itemsOfflineTask = EntityQueryProvider.ItemsService.GetChildrenAsync("favorites");
				await Task.WhenAll(favoritesOfflineTask, itemsOfflineTask).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
				var favoriteItems = itemsOfflineTask.Result.Feed.ToList();
				foreach (var fav in (favoritesOfflineTask.Result as ODataFeed<FavoriteFolder>).Feed)
				{
					var match = favoriteItems.FirstOrDefault(i => i.Id == fav.Folder.Id);
					if (match != null)
					{
						((ILocalItem)fav.Folder).SetLocalData((ILocalItem)match);
					}
				}

				value = favoritesOfflineTask.Result;
			}
			else if (apiRequest.IsFavoritesEntityRequest() && IsOnline && apiRequest.HttpMethod != null && apiRequest.HttpMethod.Equals("get", StringComparison.OrdinalIgnoreCase))
			{
				// Same as the favorite folders branch, but for Favorite entities, whose matched
				// object is Item rather than Folder.
				var favoritesOfflineTask = (Task<T>)(base.ExecuteAsync(query, token));
				var itemsOfflineTask = EntityQueryProvider.ItemsService.GetChildrenAsync("favorites");
				await Task.WhenAll(favoritesOfflineTask, itemsOfflineTask).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
				var favoriteItems = itemsOfflineTask.Result.Feed.ToList();
				foreach (var fav in (favoritesOfflineTask.Result as ODataFeed<Favorite>).Feed)
				{
					var match = favoriteItems.FirstOrDefault(i => i.Id == fav.Item.Id);
					if (match != null)
					{
						((ILocalItem)fav.Item).SetLocalData((ILocalItem)match);
					}
				}

				value = favoritesOfflineTask.Result;
			}
			else if (apiRequest.IsCapabilitiesRequest())
			{
				if (IsOnline)
				{
					// Online capabilities are persisted through CapabilityService together with
					// the query.
					var onlineCapabilities = await base.ExecuteAsync(query, token).ConfigureAwait(AppConfig.ContinueOnCapturedContext) as ODataFeed<Capability>;
					// If T is not ODataFeed<Capability>, result is null and the method ends in the
					// NotSupportedException below.
					var result = onlineCapabilities as T;
					if (onlineCapabilities != null)
					{
						await EntityQueryProvider.CapabilityService.SaveCapabilitiesAsync(query as QueryBase, onlineCapabilities).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
					}

					value = result;
				}
				else
				{
					var executed = await EntityQueryProvider.ExecuteAsync(query, token).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
					value = executed as T;
				}
			}
			//Does the request have a local item counterpart?
			else if (IsOnline)
			{
				var onlineValue = await base.ExecuteAsync(query, token).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
				// For a single online item, the local copy is fetched by Id and merged.
				// MergeResults' return value is discarded, and the online object is what gets
				// returned.
				if (apiRequest.IsItemsRequest() && onlineValue is ILocalItem)
				{
					var localValue = await EntityQueryProvider.ItemsService.GetAsync((onlineValue as Item).Id);
					await EntityQueryProvider.ItemsService.MergeResults(localValue as T, onlineValue).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
				}
				value = onlineValue;
			}
			else
			{
				value = await EntityQueryProvider.ExecuteAsync(query, token).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
			}

			// This applies to every branch. A null online result also produces this exception,
			// even though its message says "locally".
			if (value == null)
			{
				throw new NotSupportedException(string.Format("This query is not supported locally: {0}", query));
			}

			return value;
		}

		/// <summary>
		/// Plain field access with no notification. It is written by connection events and read at
		/// each branch decision.
		/// </summary>
		public bool IsOnline
		{
			get { return isOnline; }
			set { isOnline = value; }
		}

		private bool isOnline;

		/// <summary>
		/// Stream queries need a connection. Offline they fail with NotSupportedException, after
		/// the session check has already run.
		/// </summary>
		[NotNull]
		public override async Task<Stream> ExecuteAsync(IStreamQuery streamQuery, CancellationToken token = new CancellationToken())
		{
			await CheckSessionAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

			if (IsOnline)
			{
				try
				{
					var result = await (base.ExecuteAsync(streamQuery, token)).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
					return result;
				}
				catch (Exception e) when (ShouldSendCredentialStatusMessage(streamQuery as QueryBase, e))
				{
					HandleAuthError(streamQuery as QueryBase, e);
					throw;
				}
			}
			else
			{
				throw new NotSupportedException("IStreamQuery is not supported locally.");
			}
		}

		[NotNull]
		public override async Task<Stream> ExecuteAsync(IQuery<Stream> streamQuery, CancellationToken token = new CancellationToken())
		{
			await CheckSessionAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

			if (IsOnline)
			{
				try
				{
					var result = await (base.ExecuteAsync(streamQuery, token)).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
					return result;
				}
				catch (Exception e) when (ShouldSendCredentialStatusMessage(streamQuery as QueryBase, e))
				{
					HandleAuthError(streamQuery as QueryBase, e);
					throw;
				}
			}
			else
			{
				// Offline, the local provider is asked for the stream. A null result means the
				// query has no local counterpart.
				var result = await EntityQueryProvider.ExecuteAsync(streamQuery).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
				if (result == null)
				{
					throw new NotSupportedException("IQuery<Stream> is not supported locally.");
				}

				return result;
			}
		}
	}
}
