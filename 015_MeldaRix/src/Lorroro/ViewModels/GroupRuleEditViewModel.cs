/*
 * Edits a group rule through a working copy of its two flags, CanCreate and CanUpdate. The
 * constructor builds the edit control, the commands and the view, then calls RejectChanges to load
 * both flags from the rule. Setting either flag marks the view model as changed, and that
 * refreshes whether the save command can run. AcceptChanges logs the edit, copies the flags back
 * onto the held rule, saves it through the current domain state and warns when scheduled jobs
 * contain the rule. When the save command completes, it either asks for the view to close or
 * reports an error.
 */
using MeldaRix.Client;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Core.Rules;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NullGuardEx;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Core.Services;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using MeldaRix.Client.Windows.Umt.Ui.Commands;
using MeldaRix.Client.Windows.Umt.Ui.Services.Logging;
using MeldaRix.Lorroro.Controls;
using MeldaRix.Lorroro.Views;

namespace MeldaRix.Lorroro.ViewModels
{
    public class GroupRuleEditViewModel : UmtViewModelBase, IRuleEditViewModel
    {
        #region Fields

        /// <summary>
        /// Created once in the constructor and handed out unchanged by RuleEditControl.
        /// </summary>
        private readonly Control ruleEditControl;

        /// <summary>
        /// Keep a referenced to the original rule being edited.
        /// This is used for change tracking.
        /// </summary>
        [MeldaRix.Client.Core.NotNull]
        private readonly IGroupRule originalRule;

        #endregion

        #region Constructor(s)

        public GroupRuleEditViewModel([CheckNull] IGroupRule rule)
        {
            if (rule == null)
                throw new ArgumentNullException(nameof(rule), "[NullGuardEx] rule is null.");

            this.ruleEditControl = new GroupRuleEditControl();

            // Edits are kept in this object's own fields, and the held rule is only written in
            // AcceptChanges.
            this.originalRule = rule;

            this.ToggleContextualHelpCommand = new ToggleRuleEditHelpCommand();
            this.SaveCommand = new SaveRuleChangesCommand();
            this.SaveCommand.Completed +=
                (sender, e) =>
                {
                    if (e.Success)
                    {
                        this.RaiseCloseRequested();
                    }
                    else
                    {
                        // The error from the failed save becomes the inner exception of the
                        // reported one.
                        var error = e.Error;
                        // Setting any validation error messages prevented error on save, but for 
                        // what ever reason has occurred we set a default message set result. 
                        var message = (e.Result as string) ?? "Failed to Save Rule changes.";
                        App.ErrorHandler(new Exception(message, error));
                    }
                };
            this.CloseCommand = new CloseRuleEditCommand();

            // Load the Rule UI.
            this.ContentView = new RuleEditView { DataContext = this };

            // This must run after SaveCommand is assigned, because each flag setter goes through
            // the IsChanged setter, which calls SaveCommand.RaiseCanExecuteChanged.
            this.RejectChanges();
        }

        #endregion

        #region IRuleEditViewModel Members

        public string RuleId => this.originalRule.ID;

        /// <summary>
        /// Only RejectChanges sets this, and it always sets it to true.
        /// </summary>
        public bool IsValid { get; private set; }

        public UmtCommand SaveCommand { get; }

        #endregion

        #region IContextualHelp Members

        public bool HasContextualHelp => false;

        /// <summary>
        /// Help is always hidden, and the setter ignores any value it is given.
        /// </summary>
        public bool IsContextualHelpVisible
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public UmtCommand ToggleContextualHelpCommand { get; private set; }

        #endregion

        #region IRevertibleChangeTracking Members

        private bool isChanged;
        /// <summary>
        /// Each set raises the change notification and asks the save command to re-check whether it
        /// can run.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                return this.isChanged;
            }
            private set
            {
                this.isChanged = value;
                this.OnPropertyChanged("IsChanged");
                this.SaveCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The log entry is built before the flags are copied, so it still sees the rule's old
        /// values next to this object's new ones.
        /// </summary>
        public void AcceptChanges()
        {
            // Log changes
            ILogEntry logEntry = new GroupRuleEditChangeLogEntry(this.originalRule, this);
            ServiceLocator.Current.GetInstance<IUmtLoggingProvider>().Report(logEntry);

            this.originalRule.CanCreate = this.CanCreate;
            this.originalRule.CanUpdate = this.CanUpdate;

            App.CurrentDomainState.SaveRule(this.originalRule);
            this.IsChanged = false;

            // The notice is checked only after the save, and it is only informational.
            if (JobUtils.GetScheduledJobsContainingRule(this.RuleId).Any())
            {
                MessageBox.Show(App.GetResource("ScheduledRuleChangeNoticeText"),
                                App.GetResource("ScheduledRuleChangeNoticeTitle"),
                                MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Each flag assignment below sets IsChanged to true through its setter, so IsChanged must
        /// be cleared last or the view would open as changed.
        /// </summary>
        public void RejectChanges()
        {
            this.CanCreate = this.originalRule.CanCreate;
            this.CanUpdate = this.originalRule.CanUpdate;

            this.IsChanged = false;
            this.IsValid = true; // Group has no validation
        }

        #endregion

        #region Options

        private bool canCreate;
        /// <summary>
        /// Any assignment marks the rule changed, even when it assigns the current value.
        /// </summary>
        public bool CanCreate
        {
            get
            {
                return this.canCreate;
            }
            set
            {
                this.canCreate = value;
                this.OnPropertyChanged("CanCreate");
                this.IsChanged = true;
            }
        }

        public string CreateText => "Create a MeldaRix distribution group and set membership for defined employees based on the selected AD object";

        private bool canUpdate;
        public bool CanUpdate
        {
            get
            {
                return this.canUpdate;
            }
            set
            {
                this.canUpdate = value;
                this.OnPropertyChanged("CanUpdate");
                this.IsChanged = true;
            }
        }

        public string UpdateText => "Update the MeldaRix distribution group membership for defined employees based on the selected AD object";

        #endregion

        #region UmtViewModelBase Members

        public override string Name => "Edit Groups Rule";

        public override Client.Windows.Umt.Core.Analytics.Screen AnalyticsScreen => Client.Windows.Umt.Core.Analytics.Screen.RuleEdit;

        public override bool IsGlobalVisible => false;

        public override bool IsNavigationVisible => false;

        public override bool IsContentVisible => false;

        public override bool IsSecondaryContentVisible => false;

        public override string ContentItemCountLabelText => string.Empty;

        public override string SecondaryContentItemCountLabelText => string.Empty;

        /// <summary>
        /// This view has no navigation, so there is nothing to load.
        /// </summary>
        protected override void LoadSelectedNavItem() { }

        #endregion

        #region IRuleEditViewModel Members

        public Control RuleEditControl
        {
            get
            {
                return this.ruleEditControl;
            }
        }

        #endregion

    }
}
