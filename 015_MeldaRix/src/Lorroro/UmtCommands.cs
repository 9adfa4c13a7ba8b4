/*
 * Defines a WPF command base and a set of small commands built on it. UmtCommand implements
 * ICommand and adds Entered, ProgressChanged and Completed events. Subclasses decide CanExecute
 * and do their work in Execute, then report through Completed. Most commands finish with
 * OnCompleted(null, true) to report success, and route caught exceptions through ErrorHandler,
 * which reports failure with the exception attached. All events are raised synchronously on the
 * thread running Execute.
 */
namespace MeldaRix.Lorroro
{
    public class CommandCompletedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Cancelled is separate from Success; every OnCompleted overload passes false for it
        /// except the one that takes only a cancelled flag.
        /// </summary>
        public CommandCompletedEventArgs(bool success, bool cancelled, object result = null, System.Exception err = null)
        {
            Success = success;
            Cancelled = cancelled;
            Result = result;
            Error = err;
        }

        public bool Success { get; set; }
        public bool Cancelled { get; set; }
        public object Result { get; set; }
        public System.Exception Error { get; set; }
    }

    public abstract class UmtCommand : System.Windows.Input.ICommand
    {
        public abstract bool CanExecute(object parameter);
        public abstract void Execute(object parameter);

        public event System.EventHandler CanExecuteChanged;
        public void RaiseCanExecuteChanged()
        {
            OnCanExecuteChanged();
        }
        protected virtual void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, System.EventArgs.Empty);
        }

        public event System.EventHandler<System.EventArgs> Entered;
        protected void OnEntered(System.EventArgs e)
        {
            if (Entered != null)
                Entered(this, e);
        }

        /// <summary>
        /// With a context, the original exception becomes the inner exception of a new one, e.g.
        /// context "saving" gives the message "Error: saving".
        /// </summary>
        protected virtual void ErrorHandler(System.Exception ex, string context = null)
        {
            if (string.IsNullOrWhiteSpace(context))
            {
                OnCompleted(null, false, ex);
            }
            else
            {
                OnCompleted(null, false, new System.Exception("Error: " + context, ex));
            }
        }


        public event System.EventHandler<System.ComponentModel.ProgressChangedEventArgs> ProgressChanged;
        protected void OnProgressChanged(System.ComponentModel.ProgressChangedEventArgs e)
        {
            if (ProgressChanged != null)
                ProgressChanged(this, e);
        }

        /// <summary>
        /// The event args are allocated only when something is subscribed.
        /// </summary>
        protected void OnProgressChanged(int progPercent, object state)
        {
            if (ProgressChanged != null)
                OnProgressChanged(new System.ComponentModel.ProgressChangedEventArgs(progPercent, state));
        }

        public event System.EventHandler<CommandCompletedEventArgs> Completed;
        /// <summary>
        /// This overload always reports Success false; only the cancelled flag varies.
        /// </summary>
        protected virtual void OnCompleted(bool cancelled)
        {
            if (Completed != null)
            {
                Completed(this, new CommandCompletedEventArgs(false, cancelled));
            }
        }
        protected virtual void OnCompleted(bool success, System.Exception err = null)
        {
            if (Completed != null)
            {
                Completed(this, new CommandCompletedEventArgs(success, false, err: err));
            }
        }
        /// <summary>
        /// A null first argument binds to this overload rather than the (bool, Exception) one,
        /// because null cannot convert to bool, so OnCompleted(null, true) means no result and
        /// success true.
        /// </summary>
        protected virtual void OnCompleted(object result, bool success, System.Exception err = null)
        {
            if (Completed != null)
            {
                Completed(this, new CommandCompletedEventArgs(success, false, result, err));
            }
        }
    }//end base class UmtCommand


    public sealed class CancelCommand : UmtCommand
    {
        /// <summary>
        /// A null parameter allows execution and a boxed bool is used as is; any other type fails
        /// the unbox and disallows execution.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            if (parameter == null) return true;
            try { return (bool)parameter; }
            catch { return false; }
        }

        public override void Execute(object parameter)
        {
            try
            {
                // Reports Success true and Cancelled false; raising Completed is this command's
                // only effect.
                OnCompleted(null, true);
            }
            catch (System.Exception ex) { ErrorHandler(ex); }
        }
    }//end class CancelCommand


    public sealed class ClearNavSelectionCommand : UmtCommand
    {
        public override bool CanExecute(object parameter) { return true; }

        /// <summary>
        /// Raises no Completed event, and a parameter that is not a UmtViewModelBase is ignored.
        /// </summary>
        public override void Execute(object parameter)
        {
            UmtViewModelBase umtBase = parameter as UmtViewModelBase;
            if (umtBase != null)
                umtBase.SelectedNavItem = null;
        }
    }//end class ClearNavSelectionCommand


    public sealed class OpenGenericPathCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            return (!string.IsNullOrWhiteSpace(parameter as string));
        }

        public override void Execute(object parameter)
        {
            try
            {
                string path = parameter as string;
                // Execute checks again because it can be called without a prior CanExecute; when
                // the check fails, nothing runs and Completed is not raised.
                if (CanExecute(parameter))
                {
                    // Any exception from starting the process is reported through ErrorHandler as
                    // a failed completion.
                    System.Diagnostics.Process.Start(path ?? string.Empty);
                    OnCompleted(null, true);
                }
            }
            catch (System.Exception ex) { ErrorHandler(ex); }
        }
    }//end class OpenGenericPathCommand


    public sealed class CopyTextToClipboardCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            return (parameter != null);
        }

        public override void Execute(object parameter)
        {
            if (parameter != null)
            {
                // Any non-null object is copied through its ToString.
                string text = parameter.ToString();
                try
                {
                    System.Windows.Clipboard.SetText(text);
                    OnCompleted(null, true);
                }
                catch (System.Exception ex)
                {
                    // The user sees a message box first, then Completed reports the failure.
                    System.Windows.MessageBox.Show(ex.Message, "Error copying to Clipboard.", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    ErrorHandler(ex);
                }
            }
        }
    }//end class CopyTextToClipboardCommand


    public sealed class SaveConfigCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            // Requires a UmtConfig, yet Execute still completes with success when handed anything
            // else, since it only skips raising the change event.
            return (parameter != null && parameter is UmtConfig);
        }

        public override void Execute(object parameter)
        {
            try
            {
                var c = parameter as UmtConfig;
                // Saving is done by raising the config's changed event; this command writes
                // nothing itself.
                if (c != null) c.RaiseChangedEvent();
                OnCompleted(null, true);
            }
            catch (System.Exception ex) { ErrorHandler(ex); }
        }
    }//end class SaveConfigCommand


    public sealed class LaunchProxyConfigCommand : UmtCommand
    {
        /// <summary>
        /// The bare file name in this public field is passed to Process.Start unchanged.
        /// </summary>
        public string ProxyConfigToolName = "MeldaRixProxyConfig.exe";

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // Logging and the analytics event come before the launch, so they are recorded
                // even when starting the process throws.
                Configuration.LogInformationAsync("Launching Proxy Config Tool");
                Analytics.Analytics.ReportAnalyticsEvent(Analytics.EventCategory.Proxy, Analytics.EventAction.LaunchSettings, null, null);
                System.Diagnostics.Process.Start(ProxyConfigToolName);
                OnCompleted(null, true);
            }
            catch (System.Exception ex) { ErrorHandler(ex); }
        }
    }//end LaunchProxyConfigCommand


    public sealed class ExportProxyCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            try
            {
                Configuration.LogInformationAsync("Export Proxy Settings:");
                Analytics.Analytics.ReportAnalyticsEvent(Analytics.EventCategory.Proxy, Analytics.EventAction.Export, null, null);

                // The new configuration is filled from policy first, and only then exported with
                // the protected data provider.
                JalvaRa.Network.ProxyConfiguration proxy = new JalvaRa.Network.ProxyConfiguration();
                Configuration.LogInformationAsync("  Loading Proxy settings from Policy ...");
                proxy.LoadFromPolicy();

                Configuration.LogInformationAsync("  Saving Proxy settings to file ...");
                ProxyHelpers.ExportProxySettings(proxy, null, Configuration.GetProtectedDataProvider());

                OnCompleted(null, true);
            }
            catch (System.Exception ex) { ErrorHandler(ex); }
        }
    }//end ExportProxyCommand


    public sealed class RefreshMeldaRixCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            // Enabled only while an API instance exists and reports a logged-in session.
            return ((App._sfapi != null) && (App._sfapi.IsLoggedIn));
        }

        public override void Execute(object parameter)
        {
            try
            {
                App.RefreshMeldaRixState(true);
                OnCompleted(null, true);
            }
            catch (System.Exception ex) { ErrorHandler(ex); }
        }
    }//end class RefreshMeldaRixCommand


    public sealed class LogoutMeldaRixCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            return ((App._sfapi != null) && (App._sfapi.IsLoggedIn));
        }

        public override void Execute(object parameter)
        {
            try
            {
                // Execute does not repeat the CanExecute check; a null App._sfapi throws here and
                // is reported as a failed completion.
                App._sfapi.Logout();
                OnCompleted(null, true);
            }
            catch (System.Exception ex) { ErrorHandler(ex); }
        }
    }//end class LogoutMeldaRixCommand


    public sealed class InvalidateMeldaRixAuthCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            return ((App._sfapi != null) && (App._sfapi.IsLoggedIn));
        }

        public override void Execute(object parameter)
        {
            try
            {
                // Has the same login requirement as logout and completes with success once
                // SimulateExpiredAuth returns.
                App._sfapi.SimulateExpiredAuth();
                OnCompleted(null, true);
            }
            catch (System.Exception ex) { ErrorHandler(ex); }
        }
    }//end class InvalidateMeldaRixAuthCommand
}
