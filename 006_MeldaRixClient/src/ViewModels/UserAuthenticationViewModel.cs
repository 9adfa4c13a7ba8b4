/*
 * Drives the sign-in step for one host. Load parses the host's authentication headers into a list
 * of schemes and, for a Forms header, into a login URL and a token URL; it then decides whether
 * Forms sign-in is required and builds the OAuth2 helper. A browser flow passes redirect URIs to
 * TryGetOAuthResponse or TryCompleteFormsAuthenticationAsync, which both use that helper, so Load
 * must run first. For other schemes, Username and Password feed AddCredentialsCommand. That
 * command builds credentials per scheme and pushes them into the IMeldaRixClient instances already
 * created in the container. Reset clears all loaded state and is also the first step of Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NullGuardEx;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Actions;
using MeldaRix.Client.Core.Exceptions;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.Services;
using MeldaRix.Client.Sync.Services;

namespace MeldaRix.Client.ViewModels
{
    public class UserAuthenticationViewModel : SFViewModelBase
    {
        protected ICredentialStorageProvider CredentialStorageProvider
        {
            get => credentialStorageProvider;
            set
            {
                if (credentialStorageProvider != value)
                {
                    credentialStorageProvider = value;
                    OnPropertyChanged(nameof(CredentialStorageProvider));
                }
            }
        }

        /// <summary>
        /// Either slash separates a domain prefix from the user name, and the first slash found
        /// decides the split.
        /// </summary>
        private static readonly char[] DomainSlashes = { '\\', '/' };

        /// <summary>
        /// Raised once per credential, after that credential has been added to every client, and
        /// carries the account that was current at that moment.
        /// </summary>
        public event EventHandler<SFNetworkCredentialsAddedArgs> CredentialsAdded;
        
        public UserAuthenticationViewModel(IAppService appService, ICredentialStorageProvider credentialStorageProvider)
            : base(appService)
        {
            // Re-evaluates whether the add command can run when either input changes. The
            // null-conditional covers notifications raised before the command is created below.
            PropertyChanged += delegate(object sender, System.ComponentModel.PropertyChangedEventArgs args)
            {
                switch (args.PropertyName)
                {
                    case nameof(Username):
                        AddCredentialsCommand?.RaiseCanExecuteChanged();
                        break;
                    case nameof(Password):
                        AddCredentialsCommand?.RaiseCanExecuteChanged();
                        break;
                }
            };

            AddCredentialsCommand = new RelayCommand(ExecuteAddCredentialsCommand, CanExecuteAddCredentialsCommand);
            CredentialStorageProvider = credentialStorageProvider;
        }

        /// <summary>
        /// Username and Password go back to empty strings rather than null, which is what
        /// CanExecuteAddCredentialsCommand then sees.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            HostUri = null;
            FormsAuthUrl = null;
            FormsTokenUrl = null;
            Schemes = null;
            RequireFormsAuth = false;
            Username = string.Empty;
            Password = string.Empty;
        }

        /// <summary>
        /// headers must not be null, because it is materialized with ToList so the queries below
        /// enumerate it only once.
        /// </summary>
        public void Load([CheckNull] Uri hostUri, IEnumerable<AuthenticationHeader> headers)
        {
            if (hostUri is null)
                throw new ArgumentNullException(nameof(hostUri), "[NullGuardEx] hostUri is null.");

            // Resetting first means URLs from an earlier Load never carry over, so a failed parse
            // below leaves both URLs null.
            Reset();
            HostUri = hostUri;

            var headersList = headers.ToList();

            // Keeps the scheme of every header, Forms included, in header order.
            Schemes = headersList.Select(i => i.Scheme).ToList();

            // FormsAuth2 scheme parameter format:
            // {LoginUrl} Token {TokenUrl}
            var formsAuthenticationHeader = headersList.FirstOrDefault(i => i.Scheme == "Forms");
            if (formsAuthenticationHeader != null)
            {
                var headerParameterValue = formsAuthenticationHeader.Parameter ?? string.Empty;

                // Ordinal search for the separator. A parameter without it, or a missing parameter
                // treated as empty, leaves both URLs null and leads to the report below.
                var tokenUriIndex = headerParameterValue.IndexOf(" Token ", StringComparison.Ordinal);
                if (tokenUriIndex != -1)
                {
                    try
                    {
                        FormsAuthUrl = new Uri(headerParameterValue.Substring(0, tokenUriIndex));
                        // Skips the seven characters of the separator, so a parameter of the form
                        // 'L Token T' gives L as the login URL and T as the token URL.
                        FormsTokenUrl = new Uri(headerParameterValue.Substring(tokenUriIndex + 7));
                    }
                    catch (FormatException)
                    {
                        // We tried to parse something that isn't a valid URI - ignore it.
                    }
                }

                // If the first URL parsed but the second threw, the token URL is still null here,
                // so a half-parsed parameter is also reported rather than used.
                if (FormsAuthUrl != null && FormsTokenUrl != null)
                {
                    FixFormsUrls(hostUri);
                }
                else
                {
                    AppService.ReportingService.HandledException(new MeldaRixException("Invalid Forms auth parameter: " + headerParameterValue));
                }
            }

            // Forms sign-in is required only when both URLs exist and Forms is the sole scheme. A
            // host that offers Forms plus Basic gives false.
            RequireFormsAuth = FormsAuthUrl != null && FormsTokenUrl != null && Schemes.Count() == 1;

            // Without a token URL, the helper is based on the host's scheme and host name alone,
            // which drops any port and path.
            oauth2AuthenticationHelper = new OAuth2AuthenticationHelper(FormsTokenUrl ?? new Uri(hostUri.Scheme + @"://" + hostUri.Host));
            IsLoaded = true;
        }

        /// <summary>
        /// Appends query parameters to the login URL, so it must run after both URLs are set. With
        /// a root value R, the token URL plus '?root=R' is escaped as a whole and used as
        /// redirect_url, and root=R is added too; without R, only redirect_url is added.
        /// </summary>
        private void FixFormsUrls([NotNull] Uri hostUri)
        {
            var rootParam = CoreUtils.GetRootParam(hostUri);
            if (!string.IsNullOrEmpty(rootParam))
            {
                // This is to support the carrier redirect scenario in the OAuth endpoints.
                var escapedTokenUrl = Uri.EscapeDataString(FormsTokenUrl + "?root=" + rootParam);

                FormsAuthUrl = new Uri($"{FormsAuthUrl}?root={rootParam}&redirect_url={escapedTokenUrl}");
            }
            else
            {
                var escapedTokenUrl = Uri.EscapeDataString(FormsTokenUrl.ToString());

                FormsAuthUrl = new Uri($"{FormsAuthUrl}?redirect_url={escapedTokenUrl}");
            }
        }

        /// <summary>
        /// Returns null unless the helper reports the URI as a completed redirect. The helper
        /// exists only after Load.
        /// </summary>
        public IOAuthResponse TryGetOAuthResponse(Uri uri)
        {
            return oauth2AuthenticationHelper.IsComplete(uri, out var response) ? response : null;
        }

        /// <summary>
        /// Exchanges the authorization code from a completed redirect through the action service.
        /// An incomplete redirect and a failed exchange both give UnknownError with an empty
        /// message.
        /// </summary>
        public async Task<FormsAuthenticationResponse> TryCompleteFormsAuthenticationAsync(Uri redirectUri)
        {
            if (oauth2AuthenticationHelper.IsComplete(redirectUri, out var response))
            {
                var tokenQueryStringResult = await ExecuteActionAsync(ActionService.PersonalCloudActions.ExchangeAuthorizationCodeAsync(HostUri, FormsTokenUrl, response), UserAuthenticationBreadcrumb.CompleteFormsAuth);

                if (tokenQueryStringResult.Success)
                {
                    return tokenQueryStringResult.Result;
                }
            }

            return new FormsAuthenticationResponse(FormsAuthStatus.UnknownError, "");
        }

        private OAuth2AuthenticationHelper oauth2AuthenticationHelper;
        private ICredentialStorageProvider credentialStorageProvider;
        private Uri hostUri;
        private IEnumerable<string> schemes;
        private bool requireFormsAuth;
        private Uri formsAuthUrl;
        private Uri formsTokenUrl;
        private string username;
        private string password;
        private RelayCommand addCredentialsCommand;

        public Uri HostUri
        {
            get => hostUri;
            set
            {
                if (hostUri != value)
                {
                    hostUri = value;
                    // HostUriDisplay is derived from HostUri, so both are notified on each change.
                    OnPropertyChanged(nameof(HostUriDisplay));
                    OnPropertyChanged(nameof(HostUri));
                }
            }
        }

        public IEnumerable<string> Schemes
        {
            get => schemes;
            set
            {
                if (schemes != value)
                {
                    schemes = value;
                    OnPropertyChanged(nameof(Schemes));
                }
            }
        }

        public bool RequireFormsAuth
        {
            get => requireFormsAuth;
            set
            {
                if (requireFormsAuth != value)
                {
                    requireFormsAuth = value;
                    OnPropertyChanged(nameof(RequireFormsAuth));
                }
            }
        }

        public Uri FormsAuthUrl
        {
            get => formsAuthUrl;
            set
            {
                if (formsAuthUrl != value)
                {
                    formsAuthUrl = value;
                    OnPropertyChanged(nameof(FormsAuthUrl));
                }
            }
        }

        public Uri FormsTokenUrl
        {
            get => formsTokenUrl;
            set
            {
                if (formsTokenUrl != value)
                {
                    formsTokenUrl = value;
                    OnPropertyChanged(nameof(FormsTokenUrl));
                }
            }
        }

        /// <summary>
        /// Authority carries the port when the URI has a non-default one, so the display shows host
        /// and port; it stays empty until a host is loaded.
        /// </summary>
        public string HostUriDisplay => HostUri is null ? string.Empty : HostUri.Authority;

        public string Username
        {
            get => username;

            set
            {
                if (username != value)
                {
                    username = value;
                    OnPropertyChanged(nameof(Username));
                }
            }
        }

        public string Password
        {
            get => password;

            set
            {
                if (password != value)
                {
                    password = value;
                    OnPropertyChanged(nameof(Password));
                }
            }
        }

        public RelayCommand AddCredentialsCommand
        {
            get => addCredentialsCommand;
            private set
            {
                if (addCredentialsCommand != value)
                {
                    addCredentialsCommand = value;
                    OnPropertyChanged(nameof(AddCredentialsCommand));
                }
            }
        }

        /// <summary>
        /// Checks the user part after any domain prefix, so an input of 'CORP\' with a password
        /// still cannot run.
        /// </summary>
        private bool CanExecuteAddCredentialsCommand()
        {
            return !string.IsNullOrEmpty(GetUsername())
                && !string.IsNullOrEmpty(Password);
        }

        private void ExecuteAddCredentialsCommand()
        {
            // Only instances already created in the container receive the credentials; clients
            // created later are not updated here.
            var meldaRixClients = ServiceLocator.Current.GetAllCreatedInstances<IMeldaRixClient>().ToList();

            // Add the credential to all instances of IMeldaRixClient.
            foreach (var credential in GetCredentials())
            {
                // Read inside the loop, so each event carries the account current when its
                // credential was added.
                var currentAccount = AppService.CurrentUser;

                foreach (var client in meldaRixClients)
                {
                    client.AddCredentials(credential.ResourceUri, credential.AuthenticationType, credential);
                }

                CredentialsAdded?.Invoke(this, new SFNetworkCredentialsAddedArgs(credential, currentAccount));
            }
        }

        private SFNetworkCredential GetCredential(string authScheme)
        {
            return new SFNetworkCredential(authScheme, HostUri, GetUsername(), Password, GetDomain());
        }

        /// <summary>
        /// Normally builds one credential per scheme, so 'Negotiate' and 'Basic' give two
        /// credentials. On NetCore, a Basic scheme wins and is the only credential. With no schemes
        /// at all, a single credential with an empty scheme is built.
        /// </summary>
        private IEnumerable<SFNetworkCredential> GetCredentials()
        {
            if (!Schemes.IsNullOrEmpty())
            {
                // When in the NetCore version, Windows authentication is not
                // supported so use Basic authentication instead.
                if (AppConfig.IsNetCore && Schemes.Contains("Basic"))
                {
                    return new[] { GetCredential("Basic") };
                }

                // Return a credential for each scheme set.
                return Schemes.Select(GetCredential);
            }

            // Legacy: no scheme given
            return new[] { GetCredential("") };
        }

        /// <summary>
        /// Returns the text before the first slash, so 'CORP\jane' gives 'CORP'. A name without a
        /// slash, or a blank name, gives an empty string.
        /// </summary>
        protected string GetDomain()
        {
            if (string.IsNullOrWhiteSpace(Username))
            {
                return string.Empty;
            }

            var domainSep = Username.IndexOfAny(DomainSlashes);

            return domainSep < 0 ? string.Empty : Username.Substring(0, domainSep);
        }

        /// <summary>
        /// Counterpart of GetDomain: 'CORP\jane' gives 'jane', 'jane' is returned unchanged, and a
        /// blank name gives an empty string.
        /// </summary>
        protected string GetUsername()
        {
            if (string.IsNullOrWhiteSpace(Username))
            {
                return string.Empty;
            }

            var domainSep = Username.IndexOfAny(DomainSlashes);

            return domainSep < 0 ? Username : Username.Substring(domainSep + 1);
        }

        public void Cancel()
        {
            // The finish event is sent only when stopping the link timing returns a non-null
            // result, so a cancel with no timing to stop sends nothing.
            if (ReportingService.StopAndSendTiming(EventTiming.GetConnectorAccountLinkTiming(EventResult.Aborted)) != null)
                ReportingService.SendEvent(EventAction.GetConnectorAccountLinkFinish(EventResult.Aborted));
        }
    }

    /// <summary>
    /// Event data for CredentialsAdded: the credential just added, and the user that was current
    /// when it was added.
    /// </summary>
    public class SFNetworkCredentialsAddedArgs : EventArgs
    {
        public SFNetworkCredential Credential { get; private set; }

        public User User { get; set; }

        public SFNetworkCredentialsAddedArgs(SFNetworkCredential credential, User user)
        {
            Credential = credential;
            User = user;
        }
    }
}
