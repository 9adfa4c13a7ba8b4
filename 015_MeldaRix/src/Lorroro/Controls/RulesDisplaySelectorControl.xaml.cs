/*
 * Shows two links that switch the rules view between user rules and group rules, each labelled
 * with the current rule count. The constructor sets up the two commands, starts in User mode,
 * fills in the counts and then subscribes to RulesListChangedMessage. Running either command makes
 * its own link bold and broadcasts a ChangeRulesDisplayModeMessage with the chosen mode. Whenever
 * the rules list changes, the counts are read again from App.CurrentDomainState and rewritten on
 * the UI thread.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using MeldaRix.Api.Client.Logging;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Messages;
using MeldaRix.Lorroro.Messages;
using System;
using System.Linq;
using System.Windows.Controls;

namespace MeldaRix.Lorroro.Controls
{
    /// <summary>
    /// Interaction logic for RulesDisplaySelectorControl.xaml
    /// </summary>
    public partial class RulesDisplaySelectorControl : UserControl
    {
        public RulesDisplaySelectorControl()
        {
            InitializeComponent();

            UnRegisterMessages();
            ShowUserRulesCommand = new RelayCommand(ExecuteShowUserRulesCommand, CanExecuteShowUserRulesCommand);
            ShowGroupRulesCommand = new RelayCommand(ExecuteShowGroupRulesCommand, CanExecuteShowGroupRulesCommand);

            // Starting in User mode bolds the user link, but no message is sent here, so listeners
            // receive no mode change at startup.
            ChangeMode(RulesDisplayMode.User);
            UpdateCounts();

            RegisterMessages();
        }

        private void RegisterMessages()
        {
            Messenger.Current.Register<RulesListChangedMessage>(this, HandleRulesListChangedMessage);
        }

        private void UnRegisterMessages()
        {
            Messenger.Current.Unregister(this);
        }

        private void UpdateCounts()
        {
            try
            {
                // When App.CurrentDomainState is null, the ?. chain gives null and ?? turns it
                // into 0, so both labels show a count of 0.
                UserRulesCommandLink.Text = string.Format(Properties.Resources.UserRulesHeaderFormat, App.CurrentDomainState?.UserRules.Count() ?? 0);
                GroupRulesCommandLink.Text = string.Format(Properties.Resources.GroupRulesHeaderFormat, App.CurrentDomainState?.GroupRules.Count() ?? 0);
            }
            catch (NullReferenceException ex)
            {
                // The exception is logged under "RulesDisplaySelectorControl.UpdateCounts" and not
                // rethrown. If the first assignment throws, the group link keeps its previous
                // text.
                ServiceLocator.Current.GetInstance<ILogger>().Error(ex, nameof(RulesDisplaySelectorControl) + "." + nameof(UpdateCounts));
            }
        }

        /// <summary>
        /// Only one link is SemiBold at a time. Any mode other than User or Group leaves both font
        /// weights as they are.
        /// </summary>
        private void ChangeMode(RulesDisplayMode newMode)
        {
            switch (newMode)
            {
                case RulesDisplayMode.User:
                    UserRulesCommandLink.FontWeight = System.Windows.FontWeights.SemiBold;
                    GroupRulesCommandLink.FontWeight = System.Windows.FontWeights.Normal;
                    break;

                case RulesDisplayMode.Group:
                    UserRulesCommandLink.FontWeight = System.Windows.FontWeights.Normal;
                    GroupRulesCommandLink.FontWeight = System.Windows.FontWeights.SemiBold;
                    break;

            }
        }

        /// <summary>
        /// Both CanExecute handlers return true, so these commands are always enabled.
        /// </summary>
        public RelayCommand ShowUserRulesCommand { get; }
        public RelayCommand ShowGroupRulesCommand { get; }

        #region ShowUserRulesCommand Handlers
        private bool CanExecuteShowUserRulesCommand()
        {
            return true;
        }

        private void ExecuteShowUserRulesCommand()
        {
            ChangeMode(RulesDisplayMode.User);
            // The local highlight changes before the broadcast, so the bold link updates even if
            // no listener handles the message.
            Messenger.Current.Send(new ChangeRulesDisplayModeMessage { NewMode = RulesDisplayMode.User });
        }
        #endregion

        #region ShowGroupRulesCommand Handlers
        private bool CanExecuteShowGroupRulesCommand()
        {
            return true;
        }

        private void ExecuteShowGroupRulesCommand()
        {
            ChangeMode(RulesDisplayMode.Group);
            Messenger.Current.Send(new ChangeRulesDisplayModeMessage { NewMode = RulesDisplayMode.Group });
        }
        #endregion

        private void HandleRulesListChangedMessage(RulesListChangedMessage message)
        {
            // The message may arrive on a worker thread. CheckBeginInvokeOnUI runs UpdateCounts at
            // once on the UI thread, or otherwise queues it there, because UpdateCounts writes to
            // UI elements.
            DispatcherHelper.CheckBeginInvokeOnUI(UpdateCounts);
        }
    }
}
