using System;
using System.Threading.Tasks;
using NullGuardEx;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Requests;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.Core.Services.Connection;

namespace MeldaRix.Client.Core.Actions
{
    /// <summary>
    /// Actions associated with calls into Personal Cloud
    /// </summary>
    public class PersonalCloudActions : IPersonalCloudActions
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="appService"></param>
        public PersonalCloudActions(ICoreAppService appService)
        {
            AppService = appService;
        }

        /// <summary>
        /// The application service
        /// </summary>
        protected readonly ICoreAppService AppService;

        /// <summary>
        /// The MeldaRix Client.
        /// </summary>
        protected IMeldaRixClient MeldaRixClient => AppService.MeldaRixClient;

        /// <summary>
        /// Exchange the authorization code with Personal Cloud for an access and refresh token.
        /// </summary>
        /// <param name="hostUri">Specifies the URI for the host that receives the authorization code. This URI is included in the
        /// state parameter returned by the provider login dialog. </param>
        /// <param name="tokenUri">Specifies the URI used for generating the access and refresh token.</param>
        /// <param name="response">The OAuth2 response instance. If the authorization was successful,
        /// it contains the authorization code. If the authorization failed, it contains the error information sent back
        /// by the server.</param>
        /// <returns>ActionResult&lt;FormsAuthenticationResponse&gt; indicating the result of the authorization request</returns>
        public async Task<ActionResult<FormsAuthenticationResponse>> ExchangeAuthorizationCodeAsync([CheckNull] Uri hostUri, Uri tokenUri, IOAuthResponse response)
        {
            // An error response is reported as OAuthError with the server's description, before
            // any attempt to read a code.
            if (response is OAuthError)
            {
                var errorDescription = ((OAuthError)response).ErrorDescription;
                return ActionResult.Create(new FormsAuthenticationResponse(FormsAuthStatus.OAuthError, errorDescription));
            }

            var authorizationCode = response as OAuthAuthorizationCode;
            // A response that is neither an error nor a code, or a code that is null, falls
            // through to Incomplete rather than failing.
            if (authorizationCode?.Code != null)
            {
                // SafeAction captures any exception from the exchange, so a failed request becomes
                // UnknownError with its message instead of throwing.
                var result = await new SafeAction(async () =>
                {
                    // The root parameter is taken from the host URI, not the token URI, so the
                    // token request is tied to the host that received the code.
                    var root = CoreUtils.GetRootParam(hostUri);
                    var query = new Query<OAuthToken>(MeldaRixClient).Ids(tokenUri);
                    query.QueryString("code", authorizationCode.Code);
                    query.QueryString("root", root);
                    // The token returned is not read here; success depends only on the request
                    // completing without an exception.
                    var accessToken = await query.ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                });

                return ActionResult.Create(new FormsAuthenticationResponse(result.Success ? FormsAuthStatus.Success : FormsAuthStatus.UnknownError,
                    result.Exception?.Message));
            }

            return ActionResult.Create(new FormsAuthenticationResponse(FormsAuthStatus.Incomplete));
        }

        /// <summary>
        /// Validates that this folder is a RemoteStorage redirection (as of writing, which only applies to OneDrive Personal, formerly Consumer) and
        /// the current logged-in user account has the ability to modify requests, i.e. the account can be disconnected.
        /// </summary>
        /// <param name="folder">Folder.</param>
        /// <returns>bool</returns>
        public bool CanUnlinkAccount(Folder folder)
        {
            // Only folders with a redirection URI can be disconnected; a null folder also gives
            // false.
            if (folder?.Redirection?.Uri == null)
            {
                return false;
            }

            var provider = CoreUtils.GetProvider(folder);
            // Both the modify-request capability and a supported connector type are required.
            return AppService.ConnectionService.ConnectionCapabilities.HasFlag(ConnectionCapability.ExecuteModifyRequests) &&
                   (Providers.IsPersonalCloudConnector(provider) || Providers.IsOffice365Connector(provider));
        }

        /// <summary>
        /// Tells [many] Cloud Connector (including Personal Cloud) to revoke/unlink/disconnect the account associated with folder.
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        public async Task<ActionResult<bool>> UnlinkAccountAsync(Folder folder)
        {
            // A redirected folder with remote children uses its redirection URI, a symbolic link
            // uses its target, and any other folder uses its own URL.
            var uri = folder.HasRemoteChildren == true && folder.Redirection != null ? folder.Redirection.Uri :
                folder is SymbolicLink ? ((SymbolicLink)folder).Link : folder.url;
            // Without a URI there is nothing to disconnect, so false is returned and no events or
            // timing are sent.
            if (uri == null) { return ActionResult.Create(false); }

            var provider = global::MeldaRix.Api.Client.MeldaRixClient.GetProvider(uri);
            // The timing is created with Done and later relabelled with the actual outcome.
            var timingLogForDisconnect = EventTiming.GetConnectorAccountUnlinkTiming(EventResult.Done);
            AppService.ReportingService.StartTiming(timingLogForDisconnect);
            AppService.ReportingService.SendEvent(EventAction.GetConnectorAccountUnlinkStart(provider));
            var result = await new SafeAction<bool>(async () =>
            {
                var root = CoreUtils.GetRootParam(uri);
                await MeldaRixClient.Sessions.Delete().WithBaseUri(uri).QueryString("root", root).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                return true;
            });

            // Finish events and timing are sent whether the delete succeeded or failed, since
            // SafeAction does not rethrow.
            AppService.ReportingService.SendEvent(EventAction.GetConnectorAccountUnlinkFinish(result.EventResult));
            timingLogForDisconnect.SetLabel(result.EventResult);
            AppService.ReportingService.StopAndSendTiming(timingLogForDisconnect);
            return result;
        }
    }
}
