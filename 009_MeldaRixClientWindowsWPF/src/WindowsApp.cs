/*
 * Implements the login service for the Windows client on top of ClientApp. LoginAsync(OAuthToken)
 * points the API client at the token's host, adds its credentials, fetches the signed-in user and
 * stores it as AppService.CurrentUser, with LoginStarted and LoginFinished raised around the
 * attempt. Logout removes those credentials and clears CurrentUser. The deletion methods build on
 * logout. Several interface members are empty or return completed tasks.
 */
using System;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Services;
using MeldaRix.Client.Sync.AppModel;

namespace MeldaRix.Client.Windows.WPF
{
    /// <summary>
    /// Lifecycle events of the Windows app (the role of IAppEventNotifier).
    /// </summary>
    public interface IMobileAppEventNotifer : IAppEventNotifier
    {
    }

    /// <summary>
    /// The Windows client app: signs the user in and out with OAuth tokens.
    /// </summary>
    public class WindowsApp : ClientApp, ILoginService
    {
        /// <summary>
        /// Holds the url of the item given to SetStartFolder, or null when the item or its url is
        /// null. It is read back only through GetStartFolder.
        /// </summary>
        private Uri startFolder;

        public WindowsApp(IAppService appService, IMobileAppEventNotifer notifier, WPFAppConfig appConfig) : base(appService, notifier, appConfig) { }

        public event EventHandler LoginStarted;
        public event EventHandler<LoginFinishedEventArgs> LoginFinished;
        public event EventHandler DoPostLoginNavigation;

        /// <summary>
        /// Hides the base property with a cast, which throws InvalidCastException if the base
        /// service does not implement this IAppService.
        /// </summary>
        public new IAppService AppService => (IAppService)base.AppService;

        public Task LoadAsync() => Task.FromResult(0);

        /// <summary>
        /// The offline flag does not change anything; the event is raised in either case.
        /// </summary>
        public Task NavigateToStart(bool offline)
        {
            DoPostLoginNavigation?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(0);
        }

        public void ChecksForReactivation(bool userInitiatedDeactivation = false) { }

        /// <summary>
        /// Only token-based sign-in is supported; the authorization-code overload always throws.
        /// </summary>
        public Task<bool> LoginAsync(OAuthAuthorizationCode oauthAuthorizationCode) => throw new NotSupportedException();

        /// <summary>
        /// Adds the token's credentials to the API client, reads the signed-in user and makes it the
        /// current user. A failure raises LoginFinished(false), leaves no current user and is rethrown.
        /// </summary>
        public async Task<bool> LoginAsync(OAuthToken token)
        {
            // This is raised before the try, so every start is followed by a LoginFinished. That
            // holds even for a null token, whose NullReferenceException lands in the catch.
            LoginStarted?.Invoke(this, EventArgs.Empty);
            try
            {
                var uri = token.GetUri();
                // The base URI is set first so that the credentials and the Users.Get request
                // target the token's host.
                MeldaRixClient.BaseUri = uri;
                MeldaRixClient.AddOAuthCredentials(uri, token.AccessToken);
                var user = await MeldaRixClient.Users.Get().ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                // CurrentUser is replaced only after the user request succeeds. LastLogin is local
                // time with its offset.
                AppService.CurrentUser = new LocalUser(user)
                {
                    OAuthToken = token, Subdomain = token.Subdomain, AppControlPlane = token.AppControlPlane,
                    ApiControlPlane = token.ApiControlPlane, LastLogin = DateTimeOffset.Now
                };
            }
            catch (Exception ex)
            {
                AppService.CurrentUser = null;
                AppService.LoggingService?.Error(ex, "Login failed.");
                LoginFinished?.Invoke(this, new LoginFinishedEventArgs(false));
                // Rethrows with the original stack, so callers see the exception rather than a
                // false result.
                throw;
            }
            LoginFinished?.Invoke(this, new LoginFinishedEventArgs(true));
            return true;
        }

        /// <summary>
        /// Returns false without raising LoginStarted or LoginFinished when there is no user or no
        /// stored token.
        /// </summary>
        public Task<bool> LoginAsync(ILocalUser lastLoggedInUser) =>
            lastLoggedInUser?.OAuthToken == null ? Task.FromResult(false) : LoginAsync(lastLoggedInUser.OAuthToken);

        public void SetStartFolder(Item item) => startFolder = item?.url;

        public Uri GetStartFolder() => startFolder;

        public Task DeleteCurrentUserAsync(bool reportAnalytics = true, bool loginAfterwards = false) => LogoutCurrentUserAndDeleteOAuthTokenAsync(reportAnalytics);

        /// <summary>
        /// Signs out only when the user's non-null Id equals the current user's Id. A null Id or a
        /// different user gives a completed no-op.
        /// </summary>
        public Task DeleteUserAsync(User user, bool reportAnalytics = true) =>
            user?.Id != null && user.Id == AppService.CurrentUser?.Id ? LogoutCurrentUserAsync(reportAnalytics) : Task.FromResult(0);

        /// <summary>
        /// Removes the current user's OAuth credentials from the API client and clears the current user.
        /// </summary>
        public Task LogoutCurrentUserAsync(bool reportAnalytics = true)
        {
            // If the current user is not an ILocalUser, the token is null and no credentials are
            // removed, but the user is still cleared.
            var token = (AppService.CurrentUser as ILocalUser)?.OAuthToken;
            if (token != null)
            {
                // Removal is keyed by the token's URI and the scheme name, which must match how
                // the credentials were stored.
                MeldaRixClient.RemoveCredentials(token.GetUri(), "Bearer");
            }
            AppService.CurrentUser = null;
            return Task.FromResult(0);
        }

        public Task LogoutCurrentUserAndDeleteOAuthTokenAsync(bool reportAnalytics = true)
        {
            // The user is captured before logout, because logout sets CurrentUser to null.
            var user = AppService.CurrentUser as ILocalUser;
            var task = LogoutCurrentUserAsync(reportAnalytics);
            if (user != null)
            {
                // Clearing the token makes a later LoginAsync(ILocalUser) with this object return
                // false.
                user.OAuthToken = null;
            }
            return task;
        }

        public void DisplayLoginPage(ILocalUser lastUser = null) { }

        public void DisplayConnectorAuthDialog(CredentialStatusMessage message) { }
    }
}
