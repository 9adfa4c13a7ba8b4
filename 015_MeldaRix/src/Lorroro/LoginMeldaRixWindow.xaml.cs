/*
 * Shows a login dialog that either signs in to an account or re-authenticates the current session,
 * depending on the LoginMode it is given. The constructor wires a BackgroundWorker. Window_Loaded
 * prefills the stored account URL and user name and moves focus. The login button copies the
 * trimmed input into a shared LoginParams and starts the worker, whose DoWork calls App._sfapi off
 * the UI thread. The completion handler then reports errors or a failed login, or saves the
 * credentials, sends a login or re-auth event and closes the dialog with a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace MeldaRix.Lorroro
{
    public partial class LoginMeldaRixWindow : Window
    {
        #region Public Interface

        /// <summary>
        /// Set once in the constructor; it chooses both the API call in DoWork and the event sent
        /// after success.
        /// </summary>
        public LoginMode Mode { get; protected set; }
        public string ConfigureProxyText { get { return Core.Resources.AppResources.ConfigureProxyText; } }
        #endregion

        #region Free Floating Collection
        /// <summary>
        /// Written on the UI thread in loginButton_Click before the worker starts, then read by
        /// both worker handlers, so it must be filled before RunWorkerAsync.
        /// </summary>
        protected LoginParams _loginParams;
        private readonly BackgroundWorker _loginBgw;
        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the LoginMeldaRixWindow class.
        /// </summary>
        public LoginMeldaRixWindow(LoginMode mode)
        {
            // Set before InitializeComponent so XAML bindings such as ConfigureProxyText resolve
            // against this window as soon as the elements exist.
            DataContext = this;

            InitializeComponent();
            Mode = mode;
            // No progress reporting or cancellation, so a started login runs until the API call
            // returns or throws.
            _loginBgw = new BackgroundWorker { WorkerReportsProgress = false, WorkerSupportsCancellation = false };
            _loginBgw.DoWork += _loginBgw_DoWork;
            _loginBgw.RunWorkerCompleted += _loginBgw_RunWorkerCompleted;
            _loginParams = new LoginParams();
            accountUrlTextBox.IsEnabled = Mode == LoginMode.Login; // changing the URL only makes sense if logging in - otherwise, no!
        }
        #endregion


        #region Event Handlers
        #region UI Control Events


        /// <summary>
        /// Any exception while prefilling or focusing is shown in a message box rather than
        /// stopping the window from opening.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                NativeMethods.RemoveSystemMenu(this);
                accountUrlTextBox.Text = App._sfcreds.AccountUrl;
                usernameTextBox.Text = App._sfcreds.UserName;
                SetInputFocus();
            }
            catch (Exception ex)
            {
                ErrorHandler(ex, "Window_Loaded");
            }
        }

        /// <summary>
        /// Focus goes to the first empty field in order: the URL (only when it is editable), then
        /// the user name, and otherwise the password box.
        /// </summary>
        private void SetInputFocus()
        {
            if (accountUrlTextBox.IsEnabled)
            {
                if (string.IsNullOrWhiteSpace(accountUrlTextBox.Text))
                {
                    urlLabel.Focus();
                    return;
                }
            }
            if (string.IsNullOrWhiteSpace(usernameTextBox.Text))
            {
                usernameTextBox.Focus();
                return;
            }
            pwBox.Focus();
        }
        protected void ErrorHandler(Exception ex, string context)
        {
			MessageBox.Show(ex.Message, "Error: " + context);
        }
        #endregion

        #region Login


        /// <summary>
        /// Runs on a worker thread; an exception here is not caught but arrives as e.Error in the
        /// completion handler. Modes other than the two cases make no call.
        /// </summary>
        private void _loginBgw_DoWork(object sender, DoWorkEventArgs e)
        {
            switch (Mode)
            {
                case LoginMode.Login:
                    App._sfapi.Login(_loginParams.AccountUrl, _loginParams.UserName, _loginParams.Password);
                    break;
                case LoginMode.ReAuth:
                    App._sfapi.ReAuth(_loginParams.UserName, _loginParams.Password);
                    break;
            }
        }
        /// <summary>
        /// Runs after DoWork ends, whether it succeeded or threw; the busy indicator is cleared
        /// first so it never stays on.
        /// </summary>
        private void _loginBgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            loginBusyInd.IsBusy = false;

            if (e.Error != null)
            {
                ErrorHandler(e.Error, "Login (Background)");
                return;
            }

            // DoWork finished without an exception, but the API still reports no session, so this
            // counts as a rejected login.
            if (!App._sfapi.IsLoggedIn)
            {
				Configuration.LogErrorAsync("MELDARIX LOG ON FAILED");
                MessageBox.Show("MeldaRix Login Failed", "MeldaRix Login Failed", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // A failure while saving or sending the event is shown, but the dialog still closes as
            // successful below because the login itself worked.
            try
            {
                Configuration.LogInformationAsync("Successfully Logged on to MeldaRix.");
                App.UpdateMeldaRixCreds(_loginParams.AccountUrl, _loginParams.UserName, _loginParams.Password);
				switch (Mode)
				{
					case LoginMode.Login:
						Configuration.SendLoginEventAsync(App._sfapi);
						break;
					case LoginMode.ReAuth:
						Configuration.SendReAuthEventAsync(App._sfapi);
						break;
				}
            }
            catch(Exception ex)
            {
                ErrorHandler(ex, "Saving MeldaRix Account URL & User Name.");
            }

            // For a window opened with ShowDialog, setting this closes it and returns true to the
            // caller.
            this.DialogResult = true;
        }
        #endregion

        private void loginButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Configuration.LogInformationAsync("Attempting to log on to MeldaRix ...");
                // The proxy is applied before the worker starts so the login's web calls use it.
                MeldaRix.WebHelpers.Proxy = ProxyHelpers.ImportedProxy;

                loginBusyInd.IsBusy = true;
                // The URL is trimmed and lowercased and the user name only trimmed; for example "
                // Acme.Example.com " becomes "acme.example.com".
                _loginParams.AccountUrl = accountUrlTextBox.Text.Trim().ToLowerInvariant();
                _loginParams.UserName = usernameTextBox.Text.Trim();
                // The password is passed on as a SecureString and never turned into a plain string
                // here.
                _loginParams.Password = pwBox.SecurePassword;
                // If the worker is still busy from an earlier click, this throws
                // InvalidOperationException, which the catch below shows.
                _loginBgw.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                ErrorHandler(ex, "loginButton_Click");
            }
        }

        /// <summary>
        /// Exiting shuts down the whole application, not just this dialog.
        /// </summary>
        private void exitLink_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
        #endregion
    }
}
