/*
 * Drives the main window from view models. App's ViewRequested hands over a view model, and the
 * window copies its views, panel visibility and action buttons into itself, then starts its
 * LoadAsync without awaiting it. Popup requests take a parallel path with their own field, overlay
 * and action stack, so a popup sits over the main view without replacing it. Messenger messages
 * become loading views, dashboard navigation, popups or a separate modal overlay, and each is
 * marshalled onto the UI thread first. Window size and maximized state are read from App in the
 * constructor and written back on closing, where the Messenger registrations are also dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Threading;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Core.Messages;
using MeldaRix.Client.Windows.Umt.Messages;
using MeldaRix.Lorroro.Messages;
using MeldaRix.Lorroro.ViewModels;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// The shell shown after sign-in: hosts the view App requests, its actions, popups and the
    /// domain-connect and error dialogs.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The view model whose views fill the three main frames. Its CloseRequested and
        /// IsLockedChanged handlers are detached before it is replaced, so a replaced view model
        /// cannot reach the window.
        /// </summary>
        private UmtViewModelBase currentVm;
        /// <summary>
        /// Kept apart from currentVm so a popup never changes the main view. It is null while no
        /// popup is shown.
        /// </summary>
        private UmtViewModelBase popupVm;

        public MainWindow()
        {
            InitializeComponent();

            // A stored width or height of 0 or less leaves that dimension as it is. Each is
            // checked on its own, so a stored width of 1200 with a height of 0 changes only Width.
            var size = App.LoadWindowSize();
            if (size.Width > 0) Width = size.Width;
            if (size.Height > 0) Height = size.Height;
            if (App.LoadWindowIsMaximized()) WindowState = WindowState.Maximized;

            App.ViewRequested += App_ViewRequested;
            App.PopupViewRequested += App_PopupViewRequested;
            App.AppError += App_AppError;
            // Errors from the domain-connect window reach the same App.ErrorHandler as every other
            // failure in this window.
            domainConnectWindow.Error = (s, e) => App.ErrorHandler(e.Error);

            // Messenger callbacks may arrive on any thread. CheckBeginInvokeOnUI runs the lambda
            // at once on the UI thread and otherwise queues it on the dispatcher, so each handler
            // below touches controls only from the UI thread.
            Messenger.Current.Register<LoadingStartMessage>(this, m => DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (m.ShowLoadingView)
                    App.RequestView(new LoadingViewModel(m.Stage, m.TotalItems));
            }));
            Messenger.Current.Register<LoadingCompleteMessage>(this, m => DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Navigation happens only when a domain is connected. Without a CurrentDomainState
                // the current view stays.
                if (m.GoToDashboard && App.CurrentDomainState != null)
                    App.DashboardCommand.Execute(null);
            }));
            Messenger.Current.Register<RulesListChangedMessage>(this, m => DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // A changed rules list can change whether Rules and Search are usable, so bound
                // buttons are told to query CanExecute again.
                App.RulesCommand.RaiseCanExecuteChanged();
                App.SearchCommand.RaiseCanExecuteChanged();
            }));
            Messenger.Current.Register<ConnectDomainStartMessage>(this, m => DispatcherHelper.CheckBeginInvokeOnUI(ShowDomainConnect));
            Messenger.Current.Register<LocalADLinkResetModeChangedMessage>(this, m => DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                // Mode changes without DisplayModal are ignored here.
                if (m.DisplayModal)
                    App.RequestPopupView(this, new ADLinkResetMessageViewModel(ADLinkResetModalContext.LocalEnter));
            }));
            Messenger.Current.Register<GlobalLinkResetEnabledMessage>(this, m => DispatcherHelper.CheckBeginInvokeOnUI(() =>
                App.RequestPopupView(this, new ADLinkResetMessageViewModel(ADLinkResetModalContext.GlobalEnter, m.Status))));
            Messenger.Current.Register<UsageRequirementsNotMetMessage>(this, m => DispatcherHelper.CheckBeginInvokeOnUI(() => HandleUsageRequirementsNotMet(m)));
            // Shown as a popup, so the current view and its data stay in place behind the warning.
            Messenger.Current.Register<APIConflictExceptionMessage>(this, m => DispatcherHelper.CheckBeginInvokeOnUI(() =>
                App.RequestPopupView(this, new ConflictWarningViewModel
                {
                    WarningText = "MeldaRix reported a conflict with changes made elsewhere. Refresh and check the results before processing again."
                })));
            // Uses its own overlay and host, separate from the popup overlay, so a modal and a
            // popup can be shown independently. CloseModalMessage hides the overlay and drops the
            // hosted view.
            Messenger.Current.Register<DisplayModalMessage>(this, m => DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                modalHost.Content = m.View;
                modalOverlay.Visibility = Visibility.Visible;
            }));
            Messenger.Current.Register<CloseModalMessage>(this, m => DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                modalOverlay.Visibility = Visibility.Collapsed;
                modalHost.Content = null;
            }));
        }

        private void ShowDomainConnect()
        {
            // Preselects the first key the dictionary enumerates, or the key type's default when
            // there are no domains, before the list is refreshed and the window shown.
            domainConnectWindow.SelectedDomain = App.GetDomainsForSelector().Keys.FirstOrDefault();
            domainConnectWindow.RefreshDomains();
            domainConnectWindow.Show();
            // Connect(true) is only called when App.ConnectDefaultDomainOnStartup is set, and only
            // after the window is shown.
            if (App.ConnectDefaultDomainOnStartup)
                domainConnectWindow.Connect(true);
        }

        private void HandleUsageRequirementsNotMet(UsageRequirementsNotMetMessage m)
        {
            // The account check comes first, so when both flags are set only the full-view warning
            // appears. That warning replaces the main view, while a missing role only adds a popup
            // over it. With neither flag set, nothing happens.
            if (m.MissingAccountSetting)
            {
                var vm = new WarningViewModel();
                vm.WarningText = "This MeldaRix account does not have the settings the User Management Tool needs. Contact MeldaRix support to enable them.";
                App.RequestView(vm);
            }
            else if (m.MissingRole)
            {
                App.RequestPopupView(this, new ConflictWarningViewModel
                {
                    WarningText = "Your MeldaRix user cannot manage policies, so policy settings in rules cannot be changed."
                });
            }
        }

        private void App_AppError(object sender, ErrorEventArgs e)
        {
            // The check runs before any dispatch, so hidden or null errors never reach the UI
            // thread. The dialog's DataContext is only the message string.
            if (!e.ShowToUser || e.Error == null)
                return;
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                errorDialog.DataContext = e.Error.Message;
                errorDialog.Show();
            });
        }

        private void App_ViewRequested(object sender, ViewRequestEventArgs e)
        {
            // App.IsViewLocked is mirrored from a locked view model such as the Rules screen
            // during a run. A request made while it is set is dropped, not queued.
            if (App.IsViewLocked || e.ViewModel == null)
                return;

            if (currentVm != null)
            {
                currentVm.CloseRequested -= CurrentVm_CloseRequested;
                currentVm.IsLockedChanged -= CurrentVm_IsLockedChanged;
            }

            var vm = e.ViewModel;
            currentVm = vm;
            vm.CloseRequested += CurrentVm_CloseRequested;
            vm.IsLockedChanged += CurrentVm_IsLockedChanged;
            DataContext = vm;

            // The column width is zeroed as well as the panel collapsed, so a hidden navigation
            // area takes no room. It is 300 px when shown.
            navPanel.Visibility = vm.IsNavigationVisible ? Visibility.Visible : Visibility.Collapsed;
            navColumn.Width = vm.IsNavigationVisible ? new GridLength(300) : new GridLength(0);
            contentPanel.Visibility = vm.IsContentVisible ? Visibility.Visible : Visibility.Collapsed;
            secondaryPanel.Visibility = vm.IsSecondaryContentVisible ? Visibility.Visible : Visibility.Collapsed;

            navFrame.Content = vm.NavView;
            contentFrame.Content = vm.ContentView;
            secondaryFrame.Content = vm.SecondaryContentView;

            FillActions(navActionsStack, vm.NavigationActions);
            FillActions(contentActionsStack, vm.ContentActions);
            FillActions(secondaryActionsStack, vm.SecondaryContentActions);
            // Called directly so globalBar reflects the new view model's lock state immediately,
            // without waiting for its first IsLockedChanged.
            CurrentVm_IsLockedChanged(vm, EventArgs.Empty);

            // Not awaited, so the view is shown before LoadAsync finishes.
            LoadViewModel(vm);
        }

        /// <summary>
        /// The catch is what keeps a failed load from escaping. An exception leaving an async void
        /// method is raised on the synchronization context, because there is no caller to observe
        /// it.
        /// </summary>
        private static async void LoadViewModel(UmtViewModelBase vm)
        {
            try
            {
                await vm.LoadAsync();
            }
            catch (Exception ex)
            {
                App.ErrorHandler(ex);
            }
        }

        private void CurrentVm_IsLockedChanged(object sender, EventArgs e)
        {
            // The global bar is enabled when there is no current view model or it is unlocked.
            globalBar.IsEnabled = currentVm == null || !currentVm.IsLocked;
        }

        private void CurrentVm_CloseRequested(object sender, EventArgs e)
        {
            // The sender check ignores requests from any view model other than the current one.
            // Without a connected domain a close request does nothing.
            if (sender == currentVm && App.CurrentDomainState != null)
                App.DashboardCommand.Execute(null);
        }

        private void App_PopupViewRequested(object sender, ViewRequestEventArgs e)
        {
            if (e.ViewModel == null)
                return;

            // Unhooks and clears any popup already shown, so at most one popup exists and a new
            // request replaces the old one.
            ClosePopup();

            popupVm = e.ViewModel;
            popupVm.CloseRequested += PopupVm_CloseRequested;
            popupOverlay.DataContext = popupVm;
            popupTitle.Text = popupVm.Name;
            popupFrame.Content = popupVm.ContentView;
            // A popup has a single action stack: content actions first, then secondary ones, with
            // a null list counting as empty. For example, two content actions and one secondary
            // action give three buttons in that order.
            FillActions(popupActionsStack, (popupVm.ContentActions ?? new List<ActionItem>()).Concat(popupVm.SecondaryContentActions ?? new List<ActionItem>()));
            popupOverlay.Visibility = Visibility.Visible;
        }

        private void PopupVm_CloseRequested(object sender, EventArgs e)
        {
            if (sender == popupVm)
                ClosePopup();
        }

        /// <summary>
        /// Works when no popup is shown: the null check skips unhooking, and the rest only resets
        /// the overlay, frame, buttons and DataContext.
        /// </summary>
        private void ClosePopup()
        {
            if (popupVm != null)
                popupVm.CloseRequested -= PopupVm_CloseRequested;
            popupVm = null;
            popupOverlay.Visibility = Visibility.Collapsed;
            popupFrame.Content = null;
            popupActionsStack.Children.Clear();
            popupOverlay.DataContext = null;
        }

        private static void FillActions(Panel panel, IEnumerable<ActionItem> items)
        {
            // Clearing comes before the null check, so a view model without actions never inherits
            // the previous one's buttons.
            panel.Children.Clear();
            if (items == null)
                return;

            foreach (var item in items)
            {
                var control = App.GetActionControl(item);
                // Items for which App.GetActionControl returns null are skipped, not added as
                // empty slots.
                if (control != null)
                    panel.Children.Add(control);
            }
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // In the Normal state the current bounds are used. When maximized or minimized,
            // RestoreBounds gives the normal-state size, so the screen size is never stored. The
            // maximized flag is saved separately and restored in the constructor.
            var bounds = WindowState == WindowState.Normal ? new Rect(Left, Top, ActualWidth, ActualHeight) : RestoreBounds;
            App.SaveWindowSize(bounds.Width, bounds.Height, WindowState == WindowState.Maximized);
            // Drops every Messenger registration this window made, so no handler runs against a
            // closed window.
            Messenger.Current.Unregister(this);
        }
    }
}
