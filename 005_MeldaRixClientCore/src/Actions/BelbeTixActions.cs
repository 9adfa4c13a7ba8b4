/*
 * Decides whether items can be sent for electronic signature and performs the send. The check
 * first requires that the connection supports modify requests. It then uses the per-item operation
 * flags when every item carries them, and otherwise falls back to account, capability and role
 * checks. The send calls the API through the internal client inside a SafeAction, reports an
 * analytics event, and wraps the outcome in a BelbeTixResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.Core.Services.Connection;

namespace MeldaRix.Client.Core.Actions
{
    /// <summary>
    /// Result of a send: its status, the returned link (null when missing or failed) and an error
    /// message.
    /// </summary>
    public class BelbeTixResponse
    {
        public BelbeTixStatus Status { get; }
        public Uri Url { get; }
        public string Message { get; }

        public BelbeTixResponse(BelbeTixStatus status, Uri url, string message = "")
        {
            Status = status;
            Url = url;
            Message = message;
        }
    }

    public class BelbeTixActions : IBelbeTixActions
    {
        protected readonly ICoreAppService AppService;

        public BelbeTixActions(ICoreAppService appService)
        {
            AppService = appService;
        }

        /// <summary>
        /// Runs account-level checks in order and returns NotSupported at the first one that fails.
        /// Capabilities must be non-null and loaded. The account must not be flagged FINRA, and it
        /// must have BelbeTix or Esignature among its integration providers. The user must hold the
        /// User role.
        /// </summary>
        public BelbeTixStatus CanSendForSignature(CapabilityService capabilities)
        {
            if (!AppService.ConnectionService.ConnectionCapabilities.HasFlag(ConnectionCapability.ExecuteModifyRequests))
                return BelbeTixStatus.NotSupported;

            if (capabilities == null || !capabilities.IsLoaded || !capabilities.SupportsBelbeTix())
                return BelbeTixStatus.NotSupported;

            // IsFINRA is compared with true so that a null value counts as not FINRA.
            if (AppService.CurrentUser.Account.Preferences.IsFINRA == true)
                return BelbeTixStatus.NotSupported;

            if (!AppService.CurrentUser.Account.Preferences.IntegrationProviders.Contains(IntegrationProvider.BelbeTix)
             && !AppService.CurrentUser.Account.Preferences.IntegrationProviders.Contains(IntegrationProvider.Esignature))
                return BelbeTixStatus.NotSupported;

            if (!AppService.CurrentUser.Roles.Contains(UserRole.User))
                return BelbeTixStatus.NotSupported;

            return BelbeTixStatus.Allowed;
        }

        public BelbeTixStatus CanSendForSignature(IEnumerable<Item> items, CapabilityService capabilities = null)
        {
            if (!AppService.ConnectionService.ConnectionCapabilities.HasFlag(ConnectionCapability.ExecuteModifyRequests))
                return BelbeTixStatus.NotSupported;

            // The list is materialized once so that items is enumerated only a single time. A null
            // or empty sequence gives NoItemsToSign.
            var _items = items?.ToList();
            if (_items == null || _items.Count == 0)
                return BelbeTixStatus.NoItemsToSign;

            // Keeps the operation flags only for items that are non-null and whose Enum is set.
            var allOps = _items
                        .Where(i => i != null
                                 && i.ItemOperations.Enum != null)
                        .Select(i => i?.ItemOperations.Enum.Value)
                        .ToList();

            // If any item lacks flags, the per-item decision cannot be made, so the account-level
            // checks decide. For example, with three items where one has no flags, the counts are
            // 2 and 3.
            if (allOps.Count != _items.Count)
                return CanSendForSignature(capabilities);

            // The e-signature flag on every item allows any number of items.
            if (allOps.All(ops => ops.Value.HasFlag(ItemOperations.AllowSendForESignature)))
                return BelbeTixStatus.Allowed;

            if (allOps.All(ops => ops.Value.HasFlag(ItemOperations.AllowSendForBelbeTix)))
            {
                // The BelbeTix flag alone supports one item only. For example, two items
                // give RS3MultipleItems.
                if (_items.Count > 1)
                    return BelbeTixStatus.RS3MultipleItems;

                return BelbeTixStatus.Allowed;
            }

            return BelbeTixStatus.NotSupported;
        }

        public async Task<ActionResult<BelbeTixResponse>> SendForSignatureAsync([NotNull] IEnumerable<Item> items)
        {
            // The cast requires that the client also implements IInternalMeldaRixClient.
            var internalClient = (IInternalMeldaRixClient)AppService.MeldaRixClient;

            ItemProtocolLink link = null;
            // Ids are collected before the action runs, so a null item throws here rather than
            // inside SafeAction.
            var ids = items.Select(i => i.Id).ToList();
            var result = await new SafeAction(async () =>
            {
                link = await internalClient.BelbeTix
                                           .SendForSignature(ids)
                                           .ExecuteAsync()
                                           .ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            });

            // The event is reported whether the send succeeded or failed.
            AppService.ReportingService.SendEvent(EventAction.GetSendForSignature(result.EventResult));

            // On success with no exception, Message is null rather than the constructor's default
            // empty string.
            return ActionResult.Create(new BelbeTixResponse(result.Success
                                                                      ? BelbeTixStatus.DocumentsSentForSignature
                                                                      : BelbeTixStatus.SendForSignatureFailed,
                                                                  !result.Success || string.IsNullOrWhiteSpace(link?.Link)
                                                                      ? null
                                                                      : new Uri(link.Link),
                                                                  result.Exception?.Message));
        }
    }
}
