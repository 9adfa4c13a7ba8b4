/*
 * Extends the Windows app base with user sign-in and sign-out, with services taken from
 * ServiceLocator.Current. Login sets the environment type globally, gets an OAuth token by a
 * password grant against the environment's control plane, and passes it to the inherited
 * LoginAsync. LoginUserWithOAuthToken takes the same LoginAsync path with a token it already has.
 * LogoutUser writes a local user's token to its path, then clears both fields and saves the user.
 */
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Sync;
using MeldaRix.Client.Sync.AppModel;
using MeldaRix.Client.Sync.Services;
using MeldaRix.Client.ViewModels;
using MeldaRix.Lorroro;
using MeldaRix.Client.Windows.WPF;
using MeldaRix.Client.Windows.WPF.Helpers;
using System;
using System.Threading.Tasks;

namespace MeldaRix.Client.Windows.Umt.Core
{
    public class UmtApp : WindowsApp
    {
        public UmtApp(Client.Services.IAppService appService, IMobileAppEventNotifer notifier, WPFAppConfig appConfig) : base(appService, notifier, appConfig) { }

        public AdLinkResetMode LocalAdLinkResetMode { get; set; }

        public async Task<bool> Login([NullGuardEx.CheckNull] SFEnvironment environment, [NullGuardEx.CheckNull] string subdomain, [NullGuardEx.CheckNull] string userName, [NullGuardEx.CheckNull] string pw)
        {
            Globals.SetSFEnvironment(environment.Type);
            var token = await new OAuthService(ServiceLocator.Current.GetInstance<IMeldaRixDataClient>(),
                Globals.MeldaRixOAuthClientId, Globals.MeldaRixOAuthClientSecret).PasswordGrantAsync(userName, pw,
                subdomain, environment.AppControlPlane);
            return await LoginAsync(token);
        }

        public async Task<bool> LoginUserWithOAuthToken(OAuthToken oAuthToken)
        {
            return await LoginAsync(oAuthToken);
        }

        public async Task LogoutUser()
        {
            var user = AppService.CurrentUser;
            var credentialStorageHandler = ServiceLocator.Current.GetInstance<ICredentialStorageProvider>();
            // Only a local user with a token path is handled; any other user, or a null path,
            // leaves everything unchanged.
            if (user is ILocalUser localUser && localUser.OAuthTokenPath != null)
            {
                // The token is written out before the fields are nulled, since it is read from
                // localUser.
                credentialStorageHandler.StoreOAuthToken(localUser.OAuthToken, localUser.OAuthTokenPath);
                localUser.OAuthToken = null;
                localUser.OAuthTokenPath = null;
                await ServiceLocator.Current.GetInstance<ILocalUserService>().UpdateUserAsync(localUser)
                    .ConfigureAwait(MeldaRix.Client.Core.AppConfig.ContinueOnCapturedContext);
            }
        }
    }
}
