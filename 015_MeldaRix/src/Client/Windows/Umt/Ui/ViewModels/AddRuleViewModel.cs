/*
 * Drives a modal wizard that adds or edits the user rule for a directory object, and also the
 * distribution group rule when the object is a Group. An injected flow controller decides the page
 * order and which page is the end. This view model tracks CurrentPage and derives from it whether
 * the flow choice, Next and Save commands are enabled. Choosing a flow loads an existing rule from
 * the current domain state, or builds a new one, wraps it in an edit view model and then advances
 * a page. Saving accepts changes on whichever edit view models exist and closes the modal by
 * message.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using AutoNotifier;
using GalaSoft.MvvmLight.Threading;
using Serilog;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Core.Rules;
using MeldaRix.Client.Windows.Umt.Ui.AddRule;
using MeldaRix.Client.Windows.Umt.Ui.ViewModels;
using MeldaRix.Lorroro;
using MeldaRix.Lorroro.Messages;
using MeldaRix.Lorroro.ViewModels;
using MeldaRix.Client;
using MeldaRix.Client.Services;

namespace MeldaRix.Client.Windows.Umt.Ui.ViewModels
{
    public class AddRuleViewModel : SFViewModelBase
    {
        [NotNull]
        private readonly IAddRuleFlowController flowController;

        /// <summary>
        /// The object the rules are for. SourceAdObject and CanCreateGroupRule read it by type
        /// rather than storing separate typed copies.
        /// </summary>
        private readonly ICanHaveUsers targetObject;
        private AddRuleFlowPage pages;
        private UserRuleEditViewModel userRuleVM;
        private GroupRuleEditViewModel groupRuleVM;
        private string userRuleHeaderText;
        private string groupRuleHeaderText;
        private RelayCommand _cancelCommand;
        private AsyncRelayCommand<AddRuleFlowOption> _selectFlowCommand;
        private RelayCommand _nextPageCommand;
        private RelayCommand _saveRuleCommand;

        public AddRuleFlowPage CurrentPage
        {
            get { return pages; }
            private set
            {
                // The setter announces CanSave and CanGoToNextPage along with CurrentPage. The
                // constructor's PropertyChanged handler turns these announcements into command
                // state refreshes.
                if (!pages.Equals(value))
                {
                    pages = value;
                    OnPropertyChanged("CanSave");
                    OnPropertyChanged("CanGoToNextPage");
                    OnPropertyChanged("CurrentPage");
                }
            }
        }

        public UserRuleEditViewModel UserRuleViewModel
        {
            get { return userRuleVM; }
            private set
            {
                if (!Equals(userRuleVM, value))
                {
                    userRuleVM = value;
                    // Swapping an edit view model changes which validity checks CanSave includes,
                    // so CanSave is re-announced too.
                    OnPropertyChanged("CanSave");
                    OnPropertyChanged("UserRuleViewModel");
                }
            }
        }

        public GroupRuleEditViewModel GroupRuleViewModel
        {
            get { return groupRuleVM; }
            private set
            {
                if (!Equals(groupRuleVM, value))
                {
                    groupRuleVM = value;
                    OnPropertyChanged("CanSave");
                    OnPropertyChanged("GroupRuleViewModel");
                }
            }
        }

        public string UserRuleHeaderText
        {
            get { return userRuleHeaderText; }
            private set
            {
                if (userRuleHeaderText != value)
                {
                    userRuleHeaderText = value;
                    OnPropertyChanged("UserRuleHeaderText");
                }
            }
        }

        public string GroupRuleHeaderText
        {
            get { return groupRuleHeaderText; }
            private set
            {
                if (groupRuleHeaderText != value)
                {
                    groupRuleHeaderText = value;
                    OnPropertyChanged("GroupRuleHeaderText");
                }
            }
        }

        public bool CanCreateGroupRule
        {
            // LoadAsync uses this to choose between advancing the wizard for a group and going
            // straight into the user-only flow.
            get { return (SourceAdObject is Group); }
        }

        /// <summary>
        /// A missing edit view model counts as valid. For example, in the user-only flow
        /// GroupRuleViewModel stays null, so on the end page only UserRuleViewModel.IsValid
        /// decides. The null-conditional on flowController keeps the getter usable before the
        /// constructor assigns it.
        /// </summary>
        public bool CanSave
            =>
                (flowController?.IsAtEnd(CurrentPage) ?? false) && (UserRuleViewModel?.IsValid ?? true) &&
                (GroupRuleViewModel?.IsValid ?? true);

        /// <summary>
        /// Next is disabled on Start, where a flow must first be chosen through SelectFlowCommand,
        /// and on the end page, where Save takes over.
        /// </summary>
        public bool CanGoToNextPage
            =>
                (CurrentPage != AddRuleFlowPage.Start) && !(flowController?.IsAtEnd(CurrentPage) ?? false);

        private IADObject SourceAdObject
        {
            // Null when the target is not an IADObject. The header texts then end with just the
            // prefix, because of their null-conditional DisplayName access.
            get { return targetObject as IADObject; }
        }

        [AutoCommand]
        public RelayCommand CancelCommand
        {
            get
            {
                // Each command is created on first access. That is why the constructor's handler
                // and other callers use null-conditional calls on the backing fields.
                return _cancelCommand ?? (_cancelCommand = new RelayCommand(ExecuteCancelCommand,
                    CanExecuteCancelCommand));
            }
        }

        [AutoCommand]
        public AsyncRelayCommand<AddRuleFlowOption> SelectFlowCommand
            => _selectFlowCommand
               ?? (_selectFlowCommand = new AsyncRelayCommand<AddRuleFlowOption>(ExecuteSelectFlowCommand,
                       CanExecuteSelectFlowCommand));

        [AutoCommand]

        public RelayCommand NextPageCommand
            => _nextPageCommand
               ?? (_nextPageCommand = new RelayCommand(ExecuteNextPageCommand, CanExecuteNextPageCommand));

        [AutoCommand]

        public RelayCommand SaveRuleCommand
            => _saveRuleCommand
               ?? (_saveRuleCommand = new RelayCommand(ExecuteSaveRuleCommand, CanExecuteSaveRuleCommand));

        public AddRuleViewModel(
            [NotNull] IAppService appService,
            [NotNull] ICanHaveUsers adObject,
            [NotNull] IAddRuleFlowController flowController)
            : base(appService)
        {
            // Maps each announced property to the command whose CanExecute depends on it. It is
            // subscribed first so that the page assignment below is already routed through it.
            PropertyChanged += (sender, args) =>
            {
                switch (args.PropertyName)
                {
                    case "CurrentPage":
                        _selectFlowCommand?.RaiseCanExecuteChanged();
                        break;
                    case "CanGoToNextPage":
                        _nextPageCommand?.RaiseCanExecuteChanged();
                        break;
                    case "CanSave":
                        _saveRuleCommand?.RaiseCanExecuteChanged();
                        break;
                }
            };
            targetObject = adObject;
            // Assigned before flowController, so anything reading CanSave or CanGoToNextPage at
            // this point relies on their null-safe access to the controller.
            CurrentPage = AddRuleFlowPage.Start;
            this.flowController = flowController;

            UpdateCommandAvailability();
        }

        public async Task LoadAsync()
        {
            // For a Group, advances one page from Start through the flow controller without
            // initializing a flow.
            if (CanCreateGroupRule)
            {
                GoToNextPage();
            }
            else
            {
                // For any other object, the user-only flow runs directly: it loads or creates the
                // user rule and then advances.
                await SelectFlowCommand.ExecuteAsync(AddRuleFlowOption.UserOnly);
            }

            IsLoaded = true;
        }

        private void GoToNextPage()
        {
            // The controller decides the successor from the current page and from the flow set by
            // InitializeFlowAsync.
            var nextPage = flowController.GetNextPage(CurrentPage);

            // The view is asked to show the new page before CurrentPage changes.
            flowController.RequestPageView(nextPage, this);
            // The page change is marshalled to the UI thread, running at once when already on it.
            // Because the command refresh below is dispatched the same way afterwards, it sees the
            // new page.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                CurrentPage = nextPage;
            });
            UpdateCommandAvailability();
        }

        private void UpdateCommandAvailability()
        {
            // Refreshes all three commands whose CanExecute depends on page or validity state.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                SelectFlowCommand.RaiseCanExecuteChanged();
                NextPageCommand.RaiseCanExecuteChanged();
                SaveRuleCommand.RaiseCanExecuteChanged();
            });
        }

        private async Task InitializeFlowAsync(AddRuleFlowOption flow)
        {
            // Set first so later GetNextPage calls follow the chosen flow.
            flowController.SetFlow(flow);
            if (flow != AddRuleFlowOption.GroupOnly)
            {
                IUsersRule existingUserRule;
                // Reuses the rule the domain state already holds for this object, so the wizard
                // edits it instead of adding a duplicate.
                var usersRuleExists = App.CurrentDomainState.TryGetRuleForObject(SourceAdObject, out existingUserRule);
                if (!usersRuleExists)
                {
                    var newOptions = await Core.MeldaRixUserOptions.DefaultUserOptions(false);

                    // A new rule is ordered after all existing ones. For example, if the highest
                    // user rule order number is 4, the new rule gets 5.
                    existingUserRule = RulesProcessingHelpers.CreateUserRuleForObject(targetObject, App.Sfprovider,
                        newOptions, App.CurrentDomainState.HighestUserRuleOrderNum() + 1);
                }

                UserRuleHeaderText = usersRuleExists
                    ? "Edit Existing User Rule: " + SourceAdObject?.DisplayName
                    : "Add New User Rule: " + SourceAdObject?.DisplayName;

                UserRuleViewModel = new UserRuleEditViewModel(existingUserRule) { IsContextualHelpVisible = true };
                await UserRuleViewModel.LoadAsync();
            }

            if (flow != AddRuleFlowOption.UserOnly)
            {
                var targetGroup = targetObject as Group;
                IGroupRule existingGroupRule;
                // Same lookup as above, here for an existing group rule. If none exists, a new one
                // is built from the target cast to Group.
                var groupRuleExists = App.CurrentDomainState.TryGetRuleForObject(SourceAdObject, out existingGroupRule);
                if (!groupRuleExists)
                {
                    existingGroupRule = RulesProcessingHelpers.CreateGroupRuleForObject(targetGroup, App.Sfprovider);
                }

                GroupRuleHeaderText = groupRuleExists
                    ? "Edit Existing Distribution Group Rule: " + SourceAdObject?.DisplayName
                    : "Add New Distribution Group Rule: " + SourceAdObject?.DisplayName;

                // The rule is only wrapped here; changes reach it when SaveRuleCommand calls
                // AcceptChanges.
                GroupRuleViewModel = new GroupRuleEditViewModel(existingGroupRule) { IsContextualHelpVisible = true };
                await GroupRuleViewModel.LoadAsync();
            }
        }

        #region Command Callbacks

        private bool CanExecuteCancelCommand() => true;

        private void ExecuteCancelCommand()
        {
            // Closes the modal without touching either edit view model, so unsaved edits are not
            // accepted.
            Messenger.Current.Send(new CloseModalMessage());
        }

        /// <summary>
        /// A flow can only be chosen while the wizard is still on Start.
        /// </summary>
        private bool CanExecuteSelectFlowCommand(AddRuleFlowOption param) =>
            CurrentPage == AddRuleFlowPage.Start;

        private async Task ExecuteSelectFlowCommand(AddRuleFlowOption param)
        {
            IsBusy = true;
            try
            {
                await InitializeFlowAsync(param);
                // Advances only after the edit view models are loaded, so the next page has its
                // content ready.
                GoToNextPage();
            }
            catch (Exception e)
            {
                // Errors from loading or advancing are reported to the user. IsBusy is reset in
                // finally either way.
                App.ErrorHandler(e, "Error saving rule.", true, false);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private bool CanExecuteNextPageCommand() => CanGoToNextPage;

        private void ExecuteNextPageCommand()
        {
            IsBusy = true;
            try
            {
                GoToNextPage();
            }
            catch (Exception e)
            {
                App.ErrorHandler(e, "Error saving rule.", true, false);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private bool CanExecuteSaveRuleCommand() => CanSave;

        private void ExecuteSaveRuleCommand()
        {
            IsBusy = true;
            try
            {
                // Either edit view model may be null, depending on the flow chosen. Only those
                // that exist accept their changes.
                UserRuleViewModel?.AcceptChanges();
                GroupRuleViewModel?.AcceptChanges();
            }
            catch (Exception e)
            {
                App.ErrorHandler(e, "Error saving rule.", true, false);
            }
            finally
            {
                IsBusy = false;
                // The modal closes in finally, so it closes even after a failed save that was
                // reported above.
                Messenger.Current.Send(new CloseModalMessage());
            }
        }

        #endregion Command Callbacks
    }
}
