/*
 * Edits a users rule: its create and update flags, notify-on-create, a default company name and
 * three policy selections. The constructor only wires commands and views, so LoadAsync must run
 * before editing. LoadAsync refreshes the policies from the data service, fills the three policy
 * lists and gives the rule default user options if it has none. It then copies the rule's values
 * into the properties through RejectChanges and fills any empty policy selection with the
 * service's default. Company is checked on every set, and its error message is stored by property
 * name and exposed through IDataErrorInfo, while IsValid follows the latest check. AcceptChanges
 * writes every value back, saves the rule and warns when scheduled jobs contain it.
 */
using MeldaRix.Api.Client.Models;
using MeldaRix.Client;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Core.Rules;
using MeldaRix.Lorroro.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using NullGuardEx;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Core.Services;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using MeldaRix.Client.Windows.Umt.Ui.Commands;
using MeldaRix.Client.Windows.Umt.Ui.Services.Logging;
using MeldaRix.Lorroro.Properties;
using MeldaRix.Lorroro.Views;

namespace MeldaRix.Lorroro.ViewModels
{
    public class UserRuleEditViewModel : UmtViewModelBase, IRuleEditViewModel, IDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// Keep a referenced to the original rule being edited.
        /// This is used for change tracking.
        /// </summary>
        [MeldaRix.Client.Core.NotNull]
        private readonly IUsersRule originalRule;
        /// <summary>
        /// This stays null until PolicyService is first read, which resolves and caches it.
        /// </summary>
        private IMeldaRixDataService dataService;

        private ObservableCollection<Policy> userAccessPolicies;
        private ObservableCollection<Policy> storagePolicies;
        private ObservableCollection<Policy> fileAndFolderPolicies;
        /// <summary>
        /// This is true only when all three policy lists have at least one entry.
        /// </summary>
        private bool hasPolicies;

        private bool isValid;
        /// <summary>
        /// Entries are keyed by property name, and a cleared entry holds an empty string rather
        /// than being removed.
        /// </summary>
        private readonly Dictionary<string, string> fieldErrorMessages;
        #endregion

        #region Constructor(s)

        /// <summary>
        /// No values are loaded here, because LoadAsync does that once the policy lists exist.
        /// </summary>
        public UserRuleEditViewModel([CheckNull] IUsersRule rule)
        {
            if (rule == null)
                throw new ArgumentNullException(nameof(rule), "[NullGuardEx] rule is null.");

            this.RuleEditControl = new UserRuleEditControl();

            this.fieldErrorMessages = new Dictionary<string, string>();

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
        }

        /// <summary>
        /// The steps must run in this order. RejectChanges searches the three lists and reads
        /// UserOptions directly, so both have to be filled first. CorrectMissingPolicies runs last
        /// so that it only fills selections RejectChanges could not match.
        /// </summary>
        public override async Task LoadAsync()
        {
            await this.PolicyService.RefreshPoliciesAsync();
            this.UserAccessPolicies = new ObservableCollection<Policy>(this.PolicyService.GetUserAccessPolicies());
            this.StoragePolicies = new ObservableCollection<Policy>(this.PolicyService.GetStoragePolicies());
            this.FileAndFolderPolicies = new ObservableCollection<Policy>(this.PolicyService.GetFileAndFolderPolicies());
            // Example: if the storage list comes back empty, HasPolicies is false even when the
            // other two lists have entries.
            this.HasPolicies = this.UserAccessPolicies?.Count > 0 &&
                               this.StoragePolicies?.Count > 0 &&
                               this.FileAndFolderPolicies?.Count > 0;

            // The default options are stored on the original rule itself, before any save happens.
            if (this.originalRule.UserOptions == null)
            {
                this.originalRule.UserOptions = await Client.Windows.Umt.Core.MeldaRixUserOptions.DefaultUserOptions(); 
            }

            // This clears IsChanged. Any default that CorrectMissingPolicies then fills in goes
            // through a policy setter, which sets IsChanged back to true.
            this.RejectChanges();

            // Validate/Correct current policy selections
            this.CorrectMissingPolicies();
        }

        /// <summary>
        /// The service is resolved through the service locator on the first read and reused after
        /// that.
        /// </summary>
        public IMeldaRixDataService PolicyService => this.dataService ?? (this.dataService = ServiceLocator.Current.GetInstance<IMeldaRixDataService>());

        #endregion

        #region IRuleEditViewModel Members

        public string RuleId => this.originalRule.ID;

        public UmtCommand SaveCommand { get; }

        public ObservableCollection<Policy> UserAccessPolicies
        {
            get
            {
                return this.userAccessPolicies;
            }
            private set
            {
                this.userAccessPolicies = value;
                this.OnPropertyChanged("UserAccessPolicies");
            }
        }

        public UmtCommand CloseCommand { get; }

        public ObservableCollection<Policy> StoragePolicies
        {
            get
            {
                return this.storagePolicies;
            }
            private set
            {
                this.storagePolicies = value;
                this.OnPropertyChanged("StoragePolicies");
            }
        }

        public ObservableCollection<Policy> FileAndFolderPolicies
        {
            get
            {
                return this.fileAndFolderPolicies;
            }
            private set
            {
                this.fileAndFolderPolicies = value;
                this.OnPropertyChanged("FileAndFolderPolicies");
            }
        }

        public bool HasPolicies
        {
            get
            {
                return this.hasPolicies;
            }
            set
            {
                this.hasPolicies = value;
                this.OnPropertyChanged("HasPolicies");
            }
        }

        /// <summary>
        /// Each set asks the save command to re-check whether it can run.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return this.isValid;
            }
            set
            {
                this.isValid = value;
                this.OnPropertyChanged("IsValid");
                this.SaveCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion

        #region IDataErrorInfo

        /// <summary>
        /// Non-blank messages are joined with newlines. Example: with only a Company message "bad
        /// name", Error is "bad name"; with no messages, it is an empty string.
        /// </summary>
        public string Error
        {
            get
            {
                // If any field has a validation message return an error message
                // for the entity so the save button can be disabled.
                return string.Join(Environment.NewLine,
                    this.fieldErrorMessages.Values.Where(err => !string.IsNullOrWhiteSpace(err)));
            }
        }

        /// <summary>
        /// A blank name or a property with no entry gives an empty string, which means the property
        /// has no error.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                // If any field has a validation message return an error message
                // for the entity so the save button can be disabled.
                if (string.IsNullOrWhiteSpace(propertyName))
                    return string.Empty;

                string message;
                if (!this.fieldErrorMessages.TryGetValue(propertyName, out message))
                    return string.Empty;

                return message;
            }
        }

        /// <summary>
        /// When called from a property setter, CallerMemberName fills in that property's name, so
        /// the Company setter stores its message under "Company".
        /// </summary>
        private void SetErrorMessage(string message, [CallerMemberName] string propertyName = "")
        {
            this.fieldErrorMessages[propertyName] = message;
        }

        /// <summary>
        /// Storing an empty string, rather than removing the key, still lets both Error and the
        /// indexer treat the property as valid.
        /// </summary>
        private void ClearErrorMessage([CallerMemberName] string propertyName = "")
        {
            this.fieldErrorMessages[propertyName] = string.Empty;
        }

        #endregion

        #region IContextualHelp Members

        public bool HasContextualHelp => true;

        private bool isContextualHelpVisible;
        public bool IsContextualHelpVisible
        {
            get
            {
                return this.isContextualHelpVisible;
            }
            set
            {
                this.isContextualHelpVisible = value;
                this.OnPropertyChanged("IsContextualHelpVisible");
            }
        }

        public UmtCommand ToggleContextualHelpCommand { get; private set; }

        #endregion

        #region IRevertibleChangeTracking Members

        private bool isChanged;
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
        /// The log entry is built before the write-back, so it compares the rule's old values with
        /// this object's values. The Selected*.Id reads need all three selections to be non-null,
        /// and UserOptions must exist; LoadAsync sees to both.
        /// </summary>
        public void AcceptChanges()
        {
            // Log changes
            ILogEntry logEntry = new UserRuleEditChangeLogEntry(this.originalRule, this);
            ServiceLocator.Current.GetInstance<IUmtLoggingProvider>().Report(logEntry);

            this.originalRule.CanCreate = this.CanCreate;
            this.originalRule.CanUpdate = this.CanUpdate;
            this.originalRule.UserOptions.NotifyOnCreate = this.NotifyOnCreate;
            // A null Company is saved as an empty string.
            this.originalRule.UserOptions.CompanyNameDefault = this.Company ?? string.Empty;
            this.originalRule.UserOptions.UserAccessPolicy = this.SelectedUserAccessPolicy.Id;
            this.originalRule.UserOptions.StoragePolicy = this.SelectedStoragePolicy.Id;
            this.originalRule.UserOptions.FileAndFolderPolicy = this.SelectedFileAndFolderPolicy.Id;

            App.CurrentDomainState.SaveRule(this.originalRule);
            this.IsChanged = false;

            // The notice is checked only after the rule has been saved.
            if (JobUtils.GetScheduledJobsContainingRule(this.RuleId).Any())
            {
                MessageBox.Show(App.GetResource("ScheduledRuleChangeNoticeText"),
                                App.GetResource("ScheduledRuleChangeNoticeTitle"),
                                MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Each assignment goes through a setter that sets IsChanged to true, and the Company
        /// setter also re-validates and updates IsValid, so IsChanged is cleared at the end. A
        /// policy is matched by Id only when the rule has one stored. When no Id is stored, the
        /// current selection is kept, and when the Id is not in the list, the selection becomes
        /// null.
        /// </summary>
        public void RejectChanges()
        {
            this.CanCreate = this.originalRule.CanCreate;
            this.CanUpdate = this.originalRule.CanUpdate;
            // A null stored value becomes false.
            this.NotifyOnCreate = this.originalRule.UserOptions.NotifyOnCreate.GetValueOrDefault();
            this.Company = this.originalRule.UserOptions.CompanyNameDefault ?? string.Empty;
            if (this.originalRule.UserOptions?.UserAccessPolicy != null)
            {
                this.SelectedUserAccessPolicy = this.UserAccessPolicies.FirstOrDefault(p => p.Id == this.originalRule.UserOptions.UserAccessPolicy);
            }
            if (this.originalRule.UserOptions?.StoragePolicy != null)
            {
                this.SelectedStoragePolicy = this.StoragePolicies.FirstOrDefault(p => p.Id == this.originalRule.UserOptions.StoragePolicy);
            }
            if (this.originalRule.UserOptions?.FileAndFolderPolicy != null)
            {
                this.SelectedFileAndFolderPolicy = this.FileAndFolderPolicies.FirstOrDefault(p => p.Id == this.originalRule.UserOptions.FileAndFolderPolicy);
            }
            this.IsChanged = false;
        }

        /// <summary>
        /// If any one of the policy selections are null, regardless of being changed or not
        /// this will select the default policy provided by the policy service.
        /// </summary>
        private void CorrectMissingPolicies()
        {
            // Each of the three selections is checked on its own. A filled-in default goes through
            // the setter, which marks the rule as changed.
            if (this.SelectedUserAccessPolicy == null)
            {
                this.SelectedUserAccessPolicy = this.PolicyService.DefaultUserAccessPolicy;
            }


            if (this.SelectedStoragePolicy == null)
            {
                this.SelectedStoragePolicy = this.PolicyService.DefaultStoragePolicy;
            }


            if (this.SelectedFileAndFolderPolicy == null)
            {
                this.SelectedFileAndFolderPolicy = this.PolicyService.DefaultFileAndFolderPolicy;
            }
        }

        #endregion

        #region Options

        private bool notifyOnCreate;
        public bool NotifyOnCreate
        {
            get
            {
                return this.notifyOnCreate;
            }
            set
            {
                this.notifyOnCreate = value;
                this.OnPropertyChanged("NotifyOnCreate");
                this.IsChanged = true;
            }
        }

        private string company;
        public string Company
        {
            get
            {
                return this.company;
            }
            set
            {
                // The value is stored even when it fails validation, so the field can show what
                // the user typed.
                this.company = value;
                // Any earlier Company message is cleared first, so a value that passes leaves no
                // stale error behind.
                this.ClearErrorMessage();
                string validatedName;
                string errorMessage = string.Empty;
                var valid = MeldaRix.Client.Windows.Umt.Core.Validation.IsCompanyNameValid(this.company, out validatedName, ref errorMessage);
                if (valid)
                {
                    // Only a value that passes validation marks the rule as changed. An invalid
                    // value only records its error message.
                    this.IsChanged = true;
                }
                else
                {
                    this.SetErrorMessage(errorMessage);
                }
                // The notification comes after the error entry is updated, so bindings that
                // re-query the indexer see the new message.
                this.OnPropertyChanged("Company");
                // IsValid follows only this most recent Company check, and setting it asks the
                // save command to re-check whether it can run.
                this.IsValid = valid;
            }
        }

        private Policy selectedUserAccessPolicy;
        public Policy SelectedUserAccessPolicy
        {
            get
            {
                return this.selectedUserAccessPolicy;
            }
            set
            {
                // Any assignment marks the rule changed, including assignments made by
                // RejectChanges and CorrectMissingPolicies.
                this.selectedUserAccessPolicy = value;
                this.OnPropertyChanged("SelectedUserAccessPolicy");
                this.IsChanged = true;
            }
        }

        private Policy selectedStoragePolicy;
        public Policy SelectedStoragePolicy
        {
            get
            {
                return this.selectedStoragePolicy;
            }
            set
            {
                this.selectedStoragePolicy = value;
                this.OnPropertyChanged("SelectedStoragePolicy");
                this.IsChanged = true;
            }
        }

        private Policy selectedFileAndFolderPolicy;
        public Policy SelectedFileAndFolderPolicy
        {
            get
            {
                return this.selectedFileAndFolderPolicy;
            }
            set
            {
                this.selectedFileAndFolderPolicy = value;
                this.OnPropertyChanged("SelectedFileAndFolderPolicy");
                this.IsChanged = true;
            }
        }

        private bool canCreate;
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

        public string CreateText => Properties.Resources.CreateEmployeeText;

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

        public string UpdateText => Properties.Resources.UpdateEmployeeText;

        #endregion

        #region UmtViewModelBase Members

        public override string Name => Properties.Resources.EditUserRuleText;

        public override Client.Windows.Umt.Core.Analytics.Screen AnalyticsScreen => Client.Windows.Umt.Core.Analytics.Screen.RuleEdit;

        public override bool IsGlobalVisible => false;

        public override bool IsNavigationVisible => false;

        public override bool IsContentVisible => false;

        public override bool IsSecondaryContentVisible => false;

        public override string ContentItemCountLabelText => string.Empty;

        public override string SecondaryContentItemCountLabelText => string.Empty;

        protected override void LoadSelectedNavItem() { }

        #endregion

        #region IRuleEditViewModel Members

        /// <summary>
        /// Set once in the constructor.
        /// </summary>
        public Control RuleEditControl { get; }

        #endregion

    }
}
