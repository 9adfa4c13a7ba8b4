/*
 * Collects a domain, user name and password and signs in to Active Directory without blocking the
 * UI thread. Connect builds an AdCredentials value from the inputs and starts a BackgroundWorker.
 * Connectbgw_DoWork passes that value to App.ConnectDomain, and Connectbgw_RunWorkerCompleted
 * handles the resulting AuthenticationResult. On success the window closes with DialogResult true;
 * on failure it shows the message and wipes the inputs. The creds field is the state shared by
 * these steps, and ClearCreds releases it. RefreshDomains and the Closed handler report the
 * window's open and close state through the messenger.
 */
using MeldaRix.Client.Core;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Core.Resources;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using MeldaRix.Client.Windows.Umt.Messages;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using AppResources = MeldaRix.Lorroro.Resources.AppResources;

namespace MeldaRix.Lorroro
{
    public partial class DomainConnectChildWindow
    {
        /// <summary>
        /// Domain choices from App.GetDomainsForSelector, bound to the domain combo box by
        /// RefreshDomains.
        /// </summary>
        private Dictionary<string, string> domains;

        [NotNull]
        protected readonly IUmtLoggingProvider logger;

        /// <summary>
        /// Set by Connect and read on the worker thread; null when no attempt is pending or after
        /// ClearCreds has disposed its password.
        /// </summary>
        private AdCredentials? creds;

        private readonly BackgroundWorker connectbgw;

        /// <summary>
        /// True when the password box was empty at Connect; only then does a successful manual
        /// sign-in offer to enable auto-connect.
        /// </summary>
        private bool isPassthrough;

        /// <summary>
        /// Defaults to false; when true, ErrorHandler closes the window after reporting the error.
        /// </summary>
        public static DependencyProperty CloseOnErrorProperty =
            DependencyProperty.Register("CloseOnError", typeof(bool), typeof(DomainConnectChildWindow),
                                        new PropertyMetadata(false));

        /// <summary>
        /// Holds a handler as a dependency property value, so it can be assigned from XAML or
        /// binding; OnError invokes it.
        /// </summary>
        public static DependencyProperty ErrorProperty =
            DependencyProperty.Register("Error", typeof(EventHandler<ErrorEventArgs>),
                                        typeof(DomainConnectChildWindow), new PropertyMetadata());

        public DomainConnectChildWindow()
        {
            InitializeComponent();

            logger = ServiceLocator.Current.GetInstance<IUmtLoggingProvider>();

            connectbgw = new BackgroundWorker
            {
                WorkerReportsProgress = false,
                WorkerSupportsCancellation = false
            };
            connectbgw.DoWork += Connectbgw_DoWork;
            connectbgw.RunWorkerCompleted += Connectbgw_RunWorkerCompleted;
        }

        /// <summary>
        /// Reloads the domain list and restores SelectedDomain as the combo box text before
        /// announcing the Open state.
        /// </summary>
        public void RefreshDomains()
        {
            domains = App.GetDomainsForSelector();
            connect_Domain.ItemsSource = domains;
            connect_Domain.Text = SelectedDomain;
            Messenger.Current.Send<DomainConnectWndStateChangedMessage>(
                new DomainConnectWndStateChangedMessage(State.Open));
        }

        private void ChildWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Disposes the credentials and empties the fields so that a reopened window starts blank.
        /// </summary>
        private void ChildWindow_Closed(object sender, EventArgs e)
        {
            ClearCreds();
            connect_Domain.Text = string.Empty;
            Messenger.Current.Send<DomainConnectWndStateChangedMessage>(
                new DomainConnectWndStateChangedMessage(State.Close));
        }

        private bool AutoConnect { get; set; }

        public string SelectedDomain { get; set; }

        public bool CloseOnError
        {
            get { return (bool)GetValue(CloseOnErrorProperty); }
            set { SetValue(CloseOnErrorProperty, value); }
        }

        public EventHandler<ErrorEventArgs> Error
        {
            get { return (EventHandler<ErrorEventArgs>)GetValue(ErrorProperty); }
            set { SetValue(ErrorProperty, value); }
        }

        /// <summary>
        /// The busy indicator is turned off whether or not a handler is attached.
        /// </summary>
        private void OnError(Exception ex)
        {
            if (Error != null)
                Error(this, new ErrorEventArgs(ex, true));
            imBusy.IsBusy = false;
        }

        private void ErrorHandler(Exception ex)
        {
            OnError(ex);

            if (CloseOnError)
                Close();
        }

        /// <summary>
        /// Runs on the worker thread; an exception thrown here is delivered to
        /// Connectbgw_RunWorkerCompleted as e.Error rather than propagating.
        /// </summary>
        private void Connectbgw_DoWork(object sender, DoWorkEventArgs e)
        {
            if (!creds.HasValue)
                throw new Exception("Attempted to connect to domain using Credentials with no value.");

            AuthenticationResult ret = App.ConnectDomain(creds.Value.DomainName, creds.Value.UserName,
                                                         creds.Value.Password);
            e.Result = ret;
        }

        private void Connectbgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Reading e.Result while e.Error is set would throw, so the error path returns before
            // the cast.
            if (e.Error != null)
            {
                ErrorHandler(e.Error);
                return;
            }
            try
            {
                var result = (AuthenticationResult)e.Result;

                if (result.Success)
                {
                    logger.Report("Logged on Active Directory.", Serilog.Events.LogEventLevel.Information);
                    DialogResult = true;
                    // An automatic connect re-enables startup connection directly; a manual
                    // passthrough sign-in asks first, defaulting to No.
                    if (AutoConnect)
                        App.ConnectDefaultDomainOnStartup = true;
                    else if (isPassthrough && MessageBox.Show("Would you like UMT to automatically connect to this domain next time?",
                                                              "Auto-Connect?",
                                                              MessageBoxButton.YesNo,
                                                              MessageBoxImage.Question,
                                                              MessageBoxResult.No) == MessageBoxResult.Yes)
                        App.ConnectDefaultDomainOnStartup = true;
                    Close();
                }
                else
                {
                    // A failed sign-in leaves the window open for a retry, but its credentials are
                    // wiped.
                    MessageBox.Show(result.Message, AppResources.Message_ADConnectFailed, MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                    Dispatcher.Invoke(new Action(() => imBusy.IsBusy = false));
                    ClearCreds();
                }
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(new Action(() => imBusy.IsBusy = false));
                AutoConnect = false;
                App.ErrorHandler(ex, AppResources.Message_ADConnectFailed, false, false);
                MessageBox.Show(ex.Message, AppResources.Message_ADConnectFailed, MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
            finally
            {
                // Runs for every outcome, so a later manual Connect never inherits the auto flag.
                Dispatcher.Invoke(new Action(() => imBusy.IsBusy = false));
                AutoConnect = false;
            }
        }

        /// <summary>
        /// Passing true skips the auto-connect prompt after success and turns startup connection
        /// back on directly.
        /// </summary>
        public void Connect(bool auto)
        {
            AutoConnect = auto;
            try
            {
                // Cleared before the attempt; only a successful result sets it back to true.
                App.ConnectDefaultDomainOnStartup = false;
                creds = new AdCredentials
                {
                    DomainName = GetDomainName(),
                    UserName = connect_User.Text.Trim().ToLowerInvariant(),
                    Password = connect_Pw.SecurePassword
                };

                // A password Length of 0 marks a passthrough attempt.
                isPassthrough = creds.Value.Password.Length < 1;

                imBusy.IsBusy = true;
                // RunWorkerAsync throws InvalidOperationException while the worker is still busy,
                // which lands in the catch below.
                connectbgw.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Dispatcher.Invoke(new Action(() => imBusy.IsBusy = false));
                App.ErrorHandler(ex, AppResources.Message_ADConnectFailed, false, false);
                MessageBox.Show(ex.Message, AppResources.Message_ADConnectFailed, MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
        }

        private void Connect_ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Connect(false);
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }

        private void Connect_CancelButton_Click(object sender, RoutedEventArgs e)
        {
            AutoConnect = false;
            ClearCreds();
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// The SecureString is disposed before the reference is dropped; the text boxes are cleared
        /// even when creds is already null.
        /// </summary>
        private void ClearCreds()
        {
            if (creds != null)
            {
                creds.Value.Password.Dispose();
                creds = null;
            }
            connect_User.Clear();
            connect_Pw.Clear();
        }

        /// <summary>
        /// Trims and lower-cases the typed domain. Blank input such as "  " falls back to the
        /// machine's current Active Directory domain, which can throw; Connect catches that.
        /// </summary>
        private string GetDomainName()
        {
            string domain = connect_Domain.Text.Trim().ToLowerInvariant();

            if (string.IsNullOrWhiteSpace(domain))
                domain = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain().Name;

            return domain;
        }

        /// <summary>
        /// Fills the user name box from the chosen entry's selected value.
        /// </summary>
        private void Connect_Domain_DropDownClosed(object sender, EventArgs e)
        {
            if (connect_Domain.SelectedItem != null)
            {
                connect_User.Text = (string)connect_Domain.SelectedValue;
                // domain selected focus on password
                connect_Pw.Focus();
            }
        }
    }
}
