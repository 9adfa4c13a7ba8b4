/*
 * Each command does one UI action when a bound control invokes it: switch the main view, open a
 * popup or tool window, close a rule editor, copy text, or export proxy settings. Each class
 * derives from UmtCommand. Where a command catches an exception, it passes it to ErrorHandler, and
 * most commands report their result through OnCompleted; both come from that base. Several
 * CanExecute methods read the parameter as a bool flag. The rule and search commands also ask the
 * AD link reset mode helper whether rules may be changed, using the app object they get from the
 * service locator.
 */
using System;
using System.Windows;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using MeldaRix.Lorroro;

namespace MeldaRix.Client.Windows.Umt.Ui.Commands
{
    #region CancelCommand

    public sealed class CancelCommand : UmtCommand
    {
        /// <summary>
        /// A null parameter enables the command, and a boxed bool enables it by its own value. Any
        /// other type fails the unboxing cast, which is caught, so the string "true" gives false.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            if (parameter == null)
                return true;

            try
            {
                return (bool)parameter;
            }
            catch { return false; }
        }

        /// <summary>
        /// Cancelling does no work of its own: it only signals completion with a null result and
        /// success true.
        /// </summary>
        public override void Execute(object parameter)
        {
            try
            {
                OnCompleted(null, true);
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }

    #endregion CancelCommand

    #region ClearNavSelectionCommand

    public sealed class ClearNavSelectionCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Only a UmtViewModelBase parameter is handled. Anything else, including null, is ignored
        /// without signalling completion.
        /// </summary>
        public override void Execute(object parameter)
        {
            var vm = parameter as UmtViewModelBase;
            if (vm == null)
                return;

            vm.SelectedNavItem = null;
        }
    }

    #endregion


    #region CloseRuleEditCommand

    public sealed class CloseRuleEditCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Asks the user about unsaved rule changes. The editor closes only when its changes are
        /// absent, saved or discarded.
        /// </summary>
        public override void Execute(object parameter)
        {
            try
            {
                var canClose = false;

                // The parameter must be a rule editor for any prompt to appear; if it is not one,
                // canClose stays false and nothing closes.
                var ruleEditor = parameter as Lorroro.ViewModels.IRuleEditViewModel;
                if (ruleEditor != null)
                {
                    if (!ruleEditor.IsChanged)
                    {
                        canClose = true;
                    }
                    else
                    {
                        MessageBoxResult answer = MessageBoxResult.None;
                        // A valid rule offers Yes (save), No (discard) or Cancel. An invalid rule
                        // can't be saved, so only OK (discard) or Cancel is offered.
                        if (ruleEditor.IsValid)
                        {
                            answer = System.Windows.MessageBox.Show
                            (
                                "Do you want to Save your changes?",
                                "You have unsaved changes",
                                MessageBoxButton.YesNoCancel,
                                MessageBoxImage.Warning
                            );

                            switch (answer)
                            {
                                case MessageBoxResult.Yes: //Save Button
                                    ruleEditor.AcceptChanges();
                                    canClose = true;
                                    break;

                                case MessageBoxResult.No: // Discard Button
                                    ruleEditor.RejectChanges();
                                    canClose = true;
                                    break;

                                default: //Cancel Button-does nothing (just returns)
                                    canClose = false;
                                    break;
                            }
                        }
                        else
                        {
                            answer = System.Windows.MessageBox.Show
                            (
                                "Cannot save changes due to errors in rule settings.\n\n" +
                                "Click CANCEL to return to the Rule and correct the errors, \n" +
                                "or click OK to lose all your changes.",
                                "You have unsaved changes",
                                MessageBoxButton.OKCancel,
                                MessageBoxImage.Warning
                            );

                            if (answer == MessageBoxResult.OK)
                            {
                                ruleEditor.RejectChanges();
                                canClose = true;
                            }
                            else
                            {
                                canClose = false;
                            }
                        }
                    }
                }

                if (canClose)
                {
                    // Closing also needs the same object to be a UmtViewModelBase, because the
                    // close request is raised on it; an editor that isn't one stays open even
                    // after a save or discard.
                    var vm = parameter as UmtViewModelBase;
                    if(vm != null)
                        vm.RaiseCloseRequested();
                }

                // Completion is signalled with success true whether or not the editor closed,
                // including after the user picks Cancel.
                OnCompleted(null, true);
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }

    #endregion

    #region CopyTextToClipboardCommand

    public sealed class CopyTextToClipboardCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            return parameter != null;
        }

        /// <summary>
        /// The text copied is the parameter's ToString result, so any non-null object works, not
        /// only strings.
        /// </summary>
        public override void Execute(object parameter)
        {
            if (parameter == null)
                return;

            var text = parameter.ToString();
            try
            {
                Clipboard.SetText(text);
                OnCompleted(null, true);
            }
            catch (Exception ex)
            {
                // Clipboard failures, such as the clipboard being held by another process, are
                // shown to the user in a message box before the usual error handling runs.
                MessageBox.Show(ex.Message, "Error copying to Clipboard.", MessageBoxButton.OK, MessageBoxImage.Error);
                ErrorHandler(ex);
            }
        }
    }

    #endregion CopyTextToClipboardCommand

    #region DashboardViewCommand

    public sealed class DashboardViewCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            if (parameter == null)
                return true;

            try
            {
                return (bool)parameter;
            }
            catch { return false; }
        }

        public override void Execute(object parameter)
        {
            try
            {
                // The dashboard opens only when the current domain state has rules; with none,
                // this command opens the getting-started view instead.
                if (App.CurrentDomainState.HasRules)
                    App.RequestView(new DashboardViewModel());
                else
                    App.RequestView(new GettingStartedViewModel());

                OnCompleted(null, true);
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }

    #endregion DashboardViewCommand


    #region EditRuleCommand

    public sealed class EditRuleCommand : UmtCommand
    {
        /// <summary>
        /// The AD link reset mode is checked first and can block editing outright. After that, a
        /// list view model needs to be unlocked with a selected rule, and any other parameter must
        /// itself be a rule.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            if (!Core.Helpers.AdLinkResetModeHelper.CanModifyRules(((Core.UmtApp)Client.ViewModels.ServiceLocator.Current.GetInstance<Client.Windows.WPF.WindowsApp>()).LocalAdLinkResetMode))
                return false;

            var lvm = parameter as RulesViewModel;
            if (lvm != null)
                return (!lvm.IsLocked && lvm.SelectedRule != null);

            return (parameter as Core.Rules.IRule != null);
        }

        /// <summary>
        /// Takes the same two parameter shapes as CanExecute, builds the matching editor view model
        /// and shows it as a popup owned by this command.
        /// </summary>
        public override async void Execute(object parameter)
        {
            try
            {
                Core.Rules.IRule rule = null;

                // support Rules.IRule (from group detail) and RulesViewModel (from master/detail list)
                var lvm = parameter as RulesViewModel;
                if (lvm != null)
                {
                    rule = lvm.SelectedRule;
                }
                else
                {
                    var r = parameter as Core.Rules.IRule;
                    if (r != null)
                        rule = r;
                }

                if (rule != null)
                {
                    // A users rule gets the users editor, which is loaded before it is shown. Any
                    // other rule is passed on as a group rule; the as-cast gives null if the rule
                    // is not one.
                    var ur = rule as Core.Rules.IUsersRule;
                    UmtViewModelBase editvm;
                    if (ur != null)
                    {
                        Core.Analytics.Analytics.ReportAnalyticsEvent(Core.Analytics.EventCategory.Rules, Core.Analytics.EventAction.Rules_EditUsersRule);
                        editvm = new Lorroro.ViewModels.UserRuleEditViewModel(ur);
                        await editvm.LoadAsync();   // short ops - just do it here on the ui thread
                    }
                    else
                    {
                        Core.Analytics.Analytics.ReportAnalyticsEvent(Core.Analytics.EventCategory.Rules, Core.Analytics.EventAction.Rules_EditGroupsRule);
                        editvm = new Lorroro.ViewModels.GroupRuleEditViewModel(rule as Core.Rules.IGroupRule);
                    }

                    App.RequestPopupView(this, editvm);
                    // The edited rule is reported with success true; a null rule or an empty
                    // selection gives a null result with success false.
                    OnCompleted(rule, true);
                }
                else
                {
                    OnCompleted(null, false);
                }
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }

    #endregion EditRuleCommand

    #region ExportProxyCommand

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
                // Steps run in order: log and report analytics, read the proxy settings from
                // policy into a new configuration, then hand it to the proxy service together with
                // the protected-data provider from configuration.
                var Log = Client.ViewModels.ServiceLocator.Current.GetInstance<IUmtLoggingProvider>();
                Log.Report("Export Proxy Settings:", Serilog.Events.LogEventLevel.Information);
                Core.Analytics.Analytics.ReportAnalyticsEvent(Core.Analytics.EventCategory.Misc, Core.Analytics.EventAction.Misc_ExportProxySettings);

                var pc = new JalvaRa.Network.ProxyConfiguration();
                Log.Report("  Loading Proxy settings from Policy ...", Serilog.Events.LogEventLevel.Information);
                pc.LoadFromPolicy();

                Log.Report("  Saving Proxy settings to file ...", Serilog.Events.LogEventLevel.Information);
                Client.ViewModels.ServiceLocator.Current.GetInstance<Core.Services.IProxyService>().ExportProxySettings(pc, protector: Core.Configuration.GetProtectedDataProvider());
                OnCompleted(null, true);
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }

    #endregion ExportProxyCommand


    #region GettingStartedViewCommand

    public sealed class GettingStartedViewCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            if (parameter == null)
                return true;

            try
            {
                return (bool)parameter;
            }
            catch { return false; }
        }

        public override void Execute(object parameter)
        {
            try
            {
                // Unlike the dashboard command, this always opens the getting-started view,
                // whether or not rules exist.
                App.RequestView(new GettingStartedViewModel());
                OnCompleted(null, true);
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }

    #endregion GettingStartedViewCommand


    #region SearchViewCommand

    public sealed class SearchViewCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            // All four checks must hold. Because && short-circuits, IsLoadingRules is read only
            // after CurrentDomainState is known to be non-null, and search can't open while rules
            // are still loading.
            return (App.IsMeldaRixStateValid &&
                    App.CurrentDomainState != null &&
                    !App.CurrentDomainState.IsLoadingRules &&
                    Core.Helpers.AdLinkResetModeHelper.CanModifyRules(((Core.UmtApp)Client.ViewModels.ServiceLocator.Current.GetInstance<Client.Windows.WPF.WindowsApp>()).LocalAdLinkResetMode));
        }

        public override void Execute(object parameter)
        {
            try
            {
                App.RequestView(new ViewModels.SearchViewModel(null));
                OnCompleted(null, true);
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }

    #endregion SearchViewCommand

    #region HelpViewCommand

    public sealed class HelpViewCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            if (parameter == null)
                return true;

            try
            {
                return (bool)parameter;
            }
            catch { return false; }
        }

        public override void Execute(object parameter)
        {
            try
            {
                // Help opens through RequestToolWindow, unlike the other view commands here, which
                // go through RequestView.
                App.RequestToolWindow(new HelpViewModel());
                OnCompleted(null, true);
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }

    #endregion HelpViewCommand
}
