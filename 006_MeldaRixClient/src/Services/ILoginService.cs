/*
 * Handles sign-in and sign-out. It loads its state, logs in with an OAuth authorization code, an
 * OAuth token or a stored local user, navigates to the start screen, and logs out or deletes
 * users. The events LoginStarted, LoginFinished and DoPostLoginNavigation let listeners follow the
 * login flow.
 */
namespace MeldaRix.Client.Services
{
    using System;
    using System.Threading.Tasks;

    using MeldaRix.Api.Client.Models;
    using MeldaRix.Api.Client.Security.Authentication.OAuth2;
    using MeldaRix.Client.Core;
    using MeldaRix.Client.Core.Messages;
    using MeldaRix.Client.Sync.AppModel;

    public interface ILoginService
    {
        event EventHandler LoginStarted;

        event EventHandler<LoginFinishedEventArgs> LoginFinished;

        event EventHandler DoPostLoginNavigation;

        AppConfig Config { get; }

        IAppService AppService { get; }

        Task LoadAsync();

        /// <summary>
        /// The offline flag is passed through so that the start screen can be chosen for offline
        /// use.
        /// </summary>
        Task NavigateToStart(bool offline);

        void ChecksForReactivation(bool userInitiatedDeactivation = false);

        Task<bool> LoginAsync(OAuthAuthorizationCode oauthAuthorizationCode);

        Task<bool> LoginAsync(OAuthToken token);

        /// <summary>
        /// Attempt to use the last logged in user
        /// </summary>
        Task<bool> LoginAsync(ILocalUser lastLoggedInUser);

        void SetStartFolder(Item item);

        // Returns the uri for the configured start folder relative to the authorized account
        Uri GetStartFolder();

        /// <summary>
        /// reportAnalytics defaults to true and loginAfterwards to false. A bare call therefore
        /// deletes the current user with reporting on and starts no new login.
        /// </summary>
        Task DeleteCurrentUserAsync(bool reportAnalytics = true, bool loginAfterwards = false);

        Task DeleteUserAsync(User user, bool reportAnalytics = true);

        Task LogoutCurrentUserAsync(bool reportAnalytics = true);

        /// <summary>
        /// Takes the same reporting flag as LogoutCurrentUserAsync. This variant also names the
        /// OAuth token for deletion.
        /// </summary>
        Task LogoutCurrentUserAndDeleteOAuthTokenAsync(bool reportAnalytics = true);

        /// <summary>
        /// lastUser defaults to null, so the page can be shown without a previous user.
        /// </summary>
        void DisplayLoginPage(ILocalUser lastUser = null);

        void DisplayConnectorAuthDialog(CredentialStatusMessage message);
    }
}
