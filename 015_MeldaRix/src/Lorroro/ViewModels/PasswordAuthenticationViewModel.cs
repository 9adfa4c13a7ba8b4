/*
 * Drives the password sign-in screen. The user picks an environment, enters a subdomain, username
 * and password, and LoginCommand passes these to the app's Login. A PropertyChanged handler wired
 * in the constructor makes LoginCommand check again whether it can run whenever a login field
 * changes, and does the same for RetryCommand when the offline flag changes.
 * IsOfflineLayoutVisible follows the connection service: it is set at construction, on
 * ConnectionChanged while not busy, after a login failure that is not an OAuth error, and on
 * retry. Failures are logged and shown in an error dialog on the UI thread.
 */
using System;
using System.Threading.Tasks;
using NullGuardEx;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Client;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Services;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Core.Resources;
using MeldaRix.Client.Windows.Umt.Core.Services;
using MeldaRix.Client.Windows.Umt.Ui.Commands;
using MeldaRix.Client.Windows.WPF;
using MeldaRix.Client.Windows.WPF.Dialogs;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using IConnectionService = MeldaRix.Client.Core.Services.Connection.IConnectionService;
using IReportingService = MeldaRix.Client.Core.Services.IReportingService;

namespace MeldaRix.Lorroro.ViewModels
{
    public class PasswordAuthenticationViewModel : SFViewModelBase
    {
        /// <summary>
        /// The app whose Login and AppService (connection and logging services) this view model
        /// uses; it is set once in the constructor.
        /// </summary>
        private readonly UmtApp currentApp;
        private SFEnvironment selectedEnvironment;
        private string subdomain;
        private string username;
        private string password;
        private bool isOfflineLayoutVisible;

        public UmtCommand ProxyConfigCommand { get; }

        public PasswordAuthenticationViewModel(IAppService appService, [CheckNull] UmtApp app) : base(appService)
        {
            if (app == null)
            {
                throw new ArgumentNullException(nameof(app));
            }

            ProxyConfigCommand = new LaunchProxyConfigCommand();

            // The handler is attached before LoginCommand and RetryCommand are created, so each
            // call uses ?. and does nothing until the command exists.
            PropertyChanged += (sender, args) =>
            {
                switch (args.PropertyName)
                {
                    case nameof(SelectedEnvironment):
                        LoginCommand?.RaiseCanExecuteChanged();
                        break;

                    case nameof(Subdomain):
                        LoginCommand?.RaiseCanExecuteChanged();
                        break;

                    case nameof(Username):
                        LoginCommand?.RaiseCanExecuteChanged();
                        break;

                    case nameof(Password):
                        LoginCommand?.RaiseCanExecuteChanged();
                        break;

                    case nameof(IsOfflineLayoutVisible):
                        RetryCommand?.RaiseCanExecuteChanged();
                        break;
                }
            };

            this.currentApp = app;
            // The setter raises no PropertyChanged; it writes the environment's type to the global
            // setting.
            SelectedEnvironment = SFEnvironment.CurrentEnvironment;
            LoginCommand = new AsyncRelayCommand(ExecuteLoginCommandAsync, CanExecuteLoginCommand);
            RetryCommand = new RelayCommand(ExecuteRetryCommand, CanExecuteRetryCommand);
            // The connection state is evaluated before IsConnected is read, so the first layout
            // matches the current connectivity; after that the ConnectionChanged subscription
            // keeps it updated.
            currentApp.AppService.ConnectionService.EvaluateConnectionState();
            this.IsOfflineLayoutVisible = !currentApp.AppService.ConnectionService.IsConnected();
            currentApp.AppService.ConnectionService.ConnectionChanged += ConnectionServiceOnConnectionChanged;
        }

        private void ConnectionServiceOnConnectionChanged(object sender, Client.Core.Services.Connection.ConnectionChangedEventArgs e)
        {
            // While a login attempt holds IsBusy, connection events are ignored; a failed attempt
            // checks connectivity itself afterwards.
            if (!this.IsBusy)
            {
                this.IsOfflineLayoutVisible = !e.IsConnected;
            }
        }

        /// <summary>
        /// Returns the form to its initial state. Clearing fields that were not null raises
        /// PropertyChanged, which disables LoginCommand through the constructor's handler.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.IsBusy = false;
            SelectedEnvironment = SFEnvironment.CurrentEnvironment;
            this.Subdomain = null;
            this.Username = null;
            this.Password = null;
        }

        public bool CanSelectEnvironment => global::MeldaRix.Client.Windows.WPF.Globals.ShowEnvironmentSwitcher;

        public SFEnvironment SelectedEnvironment
        {
            get { return this.selectedEnvironment; }
            set
            {
                this.selectedEnvironment = value;
                // This runs on every assignment, even with the same value; value must not be null,
                // because .Type is read without a check.
                global::MeldaRix.Client.Windows.Umt.Core.Globals.SetSFEnvironment(this.selectedEnvironment.Type);
            }
        }

        public string Subdomain
        {
            get { return this.subdomain; }
            set
            {
                // PropertyChanged is raised only on a real change, and through the constructor's
                // handler that makes LoginCommand check its state again.
                if (this.subdomain != value)
                {
                    this.subdomain = value;
                    this.OnPropertyChanged(nameof(this.Subdomain));
                }
            }
        }

        public string Username
        {
            get { return this.username; }
            set
            {
                if (this.username != value)
                {
                    this.username = value;
                    this.OnPropertyChanged(nameof(this.Username));
                }
            }
        }

        public string Password
        {
            get { return this.password; }
            set
            {
                if (this.password != value)
                {
                    this.password = value;
                    this.OnPropertyChanged(nameof(this.Password));
                }
            }
        }

        public bool IsOfflineLayoutVisible
        {
            get { return this.isOfflineLayoutVisible; }
            set
            {
                if (this.isOfflineLayoutVisible != value)
                {
                    this.isOfflineLayoutVisible = value;
                    this.OnPropertyChanged(nameof(this.IsOfflineLayoutVisible));
                }
            }
        }

        public AsyncRelayCommand LoginCommand { get; }

        public RelayCommand RetryCommand { get; }

        /// <summary>
        /// Login is enabled only when the environment has a non-blank ApiControlPlane, the
        /// subdomain is not blank, and the username and password are not empty. A username made
        /// only of spaces passes, but a subdomain made only of spaces does not.
        /// </summary>
        private bool CanExecuteLoginCommand()
        {
            return !string.IsNullOrWhiteSpace(this.SelectedEnvironment?.ApiControlPlane) &&
                   !string.IsNullOrWhiteSpace(this.Subdomain) &&
                   !string.IsNullOrEmpty(this.Username) &&
                   !string.IsNullOrEmpty(this.Password);
        }

        private async Task ExecuteLoginCommandAsync()
        {
            // IsBusy stays true for the whole attempt, so ConnectionServiceOnConnectionChanged
            // ignores connection events until it is cleared after the try.
            this.IsBusy = true;

            try
            {
                ServiceLocator.Current.GetInstance<IProxyService>().SetProxy(null);

                // The subdomain and username are trimmed and lose trailing dots: " acme.. "
                // becomes "acme.." and then "acme". The password is passed unchanged.
                await currentApp.Login(this.SelectedEnvironment, this.Subdomain.Trim().TrimEnd('.'), this.Username.Trim().TrimEnd('.'), this.Password);
            }
            catch (OAuthErrorException oAuthEx)
            {
                // An OAuth error shows the server's ErrorDescription and, unlike other failures,
                // leaves the offline flag as it is.
                currentApp.AppService.LoggingService.Info(oAuthEx, "Failed to authenticate.");
                // CheckBeginInvokeOnUI runs the code directly on the UI thread, or queues it there
                // otherwise, because the await may resume on another thread.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    ModalDialog dlg = new ErrorDialog(oAuthEx.Error.ErrorDescription);
                    dlg.Title = Resources.AppResources.Message_Header_MeldaRixLogin_Failed;
                    dlg.Show();
                });
            }
            catch (Exception ex)
            {
                currentApp.AppService.LoggingService.Info(ex, "Failed to authenticate.");
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    ModalDialog dlg = new ErrorDialog(ex.Message);
                    dlg.Title = Resources.AppResources.Message_Header_MeldaRixLogin_Failed;
                    dlg.Show();
                });

                // After any other failure, connectivity is checked again so that the offline
                // layout appears if the connection was lost.
                currentApp.AppService.ConnectionService.EvaluateConnectionState();
                this.IsOfflineLayoutVisible = !currentApp.AppService.ConnectionService.IsConnected();
            }

            this.IsBusy = false;
        }

        private bool CanExecuteRetryCommand()
        {
            // This is the only condition for Retry, so the command is enabled exactly while the
            // offline layout is shown.
            return this.IsOfflineLayoutVisible;
        }

        /// <summary>
        /// Clears the proxy and checks connectivity again. Once the app is connected the flag turns
        /// false, and through the handler RetryCommand then disables itself.
        /// </summary>
        private void ExecuteRetryCommand()
        {
            ServiceLocator.Current.GetInstance<IProxyService>().SetProxy(null);
            currentApp.AppService.ConnectionService.EvaluateConnectionState();
            this.IsOfflineLayoutVisible = !currentApp.AppService.ConnectionService.IsConnected();
        }
    }
}
