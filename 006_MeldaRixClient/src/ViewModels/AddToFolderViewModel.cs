/*
 * Keeps a parallel list of access-control entries in step with the inherited Contacts collection,
 * and runs a command that adds each entry's contact to every Folder in Items. Adding, replacing or
 * removing contacts creates or drops entries, matched by contact Id. Reset unregisters the entries
 * from ViewModelLocator and clears them. InternalLoadAsync prepares a shared CommonAccessControl
 * that the command copies into each entry before adding it, and it loads account preferences that
 * later contacts use. The command's can-execute state is re-queried on IsBusy, HasErrors and
 * ContactsToAdd notifications, and after every list change.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Services;

namespace MeldaRix.Client.ViewModels
{
    public class AddToFolderViewModel : ShareBaseViewModel
    {
        public AddToFolderViewModel(IAppService appService)
            : base(appService)
        {
            // Subscribed before the command exists, so each case checks the command for null and
            // ignores any notification raised before it is assigned.
            PropertyChanged += (sender, args) =>
                {
                    switch (args.PropertyName)
                    {
                        case "IsBusy":
                            if (AddToFolderCommand != null)
                            {
                                AddToFolderCommand.RaiseCanExecuteChanged();
                            }
                            break;
                        case "HasErrors":
                            if (AddToFolderCommand != null)
                            {
                                AddToFolderCommand.RaiseCanExecuteChanged();
                            }
                            break;

                        case "ContactsToAdd":
                            if (AddToFolderCommand != null)
                            {
                                AddToFolderCommand.RaiseCanExecuteChanged();
                            }
                            break;
                    }
                };
            // The command must exist before ContactsToAdd is assigned on the next line, so that
            // assignment's notification can re-query it.
            AddToFolderCommand = new RelayCommand(ExecuteAddToFolderCommand, CanExecuteAddToFolderCommand);
            ContactsToAdd = new List<AccessControlViewModel>();

            // Subscribed only after ContactsToAdd exists, because the handler adds to and removes
            // from that list.
            Contacts.CollectionChanged += Contacts_CollectionChanged;
        }

        #region Properties

        #region AppService observable properties

        private ContactViewModel _inputContact;
        public ContactViewModel InputContact
        {
            get { return _inputContact; }
            set
            {
                if (_inputContact != value)
                {
                    _inputContact = value;
                    OnPropertyChanged("InputContact");
                }
            }
        }

        private IList<AccessControlViewModel> _contactsToAdd;
        /// <summary>
        /// Holds one entry per contact in Contacts. Changing items inside the list raises no
        /// notification, so the code that mutates it re-queries the command itself.
        /// </summary>
        public IList<AccessControlViewModel> ContactsToAdd
        {
            get { return _contactsToAdd; }
            set
            {
                if (_contactsToAdd != value)
                {
                    _contactsToAdd = value;
                    OnPropertyChanged("ContactsToAdd");
                }
            }
        }

        private AccountPreferences _preferences;
        public AccountPreferences Preferences
        {
            get { return _preferences; }
            set
            {
                if (_preferences != value)
                {
                    _preferences = value;
                    OnPropertyChanged("Preferences");
                }
            }
        }

        /// <summary>
        /// Runs the base reset first, then unregisters and clears the entries.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            ResetContacts();
        }

        #region AddToFolderCommandFailed property

        private bool _addToFolderCommandFailed;
        /// <summary>
        /// Set after each run: true when at least one contact failed to be added.
        /// </summary>
        public bool AddToFolderCommandFailed
        {
            get { return _addToFolderCommandFailed; }
            private set
            {
                if (_addToFolderCommandFailed != value)
                {
                    _addToFolderCommandFailed = value;
                    OnPropertyChanged("AddToFolderCommandFailed");
                }
            }
        }
        #endregion

        #region CommonAccessControl property

        private AccessControlViewModel _commonAccessControl;
        /// <summary>
        /// Shared template created in InternalLoadAsync; when it is non-null, each entry receives
        /// its settings just before that contact is added.
        /// </summary>
        public AccessControlViewModel CommonAccessControl
        {
            get { return _commonAccessControl; }
            set
            {
                if (_commonAccessControl != value)
                {
                    _commonAccessControl = value;
                    OnPropertyChanged("CommonAccessControl");
                }
            }
        }
        #endregion

        #endregion

        #region Commands

        private RelayCommand _addToFolderCommand;
        public RelayCommand AddToFolderCommand
        {
            get { return _addToFolderCommand; }
            private set
            {
                if (_addToFolderCommand != value)
                {
                    _addToFolderCommand = value;
                    OnPropertyChanged("AddToFolderCommand");
                }
            }
        }

        /// <summary>
        /// <para>The AddToFolderCommand adds each contact in ContactsToAdd to the selected folder(s).</para>
        /// </summary>
        [Core.Diagnostics.Interceptor]
        private async void ExecuteAddToFolderCommand()
        {
            // Through the PropertyChanged handler, this disables the command until the method
            // resets it at the end.
            IsBusy = true;

            var creationResults = new List<AccessControl>();
            var success = true;

            Exception exception = null;

            // Contacts are added one at a time; each call is awaited before the next starts.
            foreach (var contact in ContactsToAdd)
            {
                if (CommonAccessControl != null)
                {
                    contact.CopyAccessControl(CommonAccessControl);
                }
                // Only the Folder items in Items are targets; other item types are skipped by
                // OfType.
                var result = await contact.AddToFoldersAsync(Items.OfType<Folder>(), Message).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                if (result.Success)
                {
                    foreach (var accessControl in result.Result)
                    {
                        // Copies the contact's details onto each principal the call returns.
                        accessControl.Principal.CopyFromContact(contact.ContactViewModel.Contact);
                    }

                    creationResults.AddRange(result.Result);
                }
                else
                {
                    // Only the last failure's exception is kept. If contacts two and three of
                    // three fail, contact three's exception is reported and the earlier one is
                    // lost.
                    exception = result.Exception;
                }
                // Success stays true only if every contact succeeded, so any single failure makes
                // it false.
                success &= result.Success;
            }

            if (exception != null)
            {
                HandleActionResult(exception, AccessControlBreadcrumb.AddToFolders);
            }

            // The completion message below is sent on both success and failure, and it carries
            // every entry created so far, including those from a partial run.
            AddToFolderCommandFailed = !success;

            // Dispatch event that add to folder call has completed.
            MessengerInstance.Send(new Core.Messages.AddToFolderCompleteMessage(Items.OfType<Folder>().Snapshot(), creationResults));

            // Analytics events and the timing stop are sent only when every contact succeeded.
            if (success)
            {
                AppService.ReportingService.SendEvent(Core.Services.Analytics.EventAction.GetAddUserRecipients(ContactsToAdd.Count));
                AppService.ReportingService.StopAndSendTiming(Core.Services.Analytics.EventTiming.GetAddUserTiming(Core.Services.Analytics.EventResult.Done));
                AppService.ReportingService.SendEvent(Core.Services.Analytics.EventAction.GetAddUserFinish(Core.Services.Analytics.EventResult.Done));
            }

            // Re-enables the command. This line is reached only if no call above throws.
            IsBusy = false;
        }

        private bool CanExecuteAddToFolderCommand()
        {
            // Requires at least one entry, and every entry's contact must have all its
            // information; the change handler turns that requirement on for each contact.
            return !IsBusy &&
                   !HasErrors &&
                   ContactsToAdd != null && ContactsToAdd.Count > 0 &&
                   ContactsToAdd.All(x => x.ContactViewModel.HasAllInformation);
        }
        #endregion

        #endregion

        #region Methods

        [Core.Diagnostics.Interceptor]
        public override bool AddContact(ContactViewModel contactViewModel)
        {
            // A duplicate is not added and returns false, so the collection handler does not
            // create a second entry.
            if (!IsContactAlreadyAdded(contactViewModel))
            {
                Contacts.Add(contactViewModel);
                return true;
            }
            return false;
        }

        private void Contacts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Two switches are used so that Replace passes through both: entries for the new items
            // are added first, then entries for the old items are removed. For example, replacing
            // A with B adds B's entry and then drops A's.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Reset:
                    ResetContacts();
                    return;
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    //
                    // Add ViewModels for new contacts to the list of contacts that will ultimately be added to a folder(s)
                    //
                    foreach (ContactViewModel contactViewModel in e.NewItems)
                    {
                        // Preferences may still be null if loading has not finished; then
                        // RequireCompanyInfo is left unchanged. A null preference value counts as
                        // false.
                        if (Preferences != null)
                        {
                            contactViewModel.RequireCompanyInfo = Preferences.RequireCompanyNameWithUserInfo ?? false;
                        }

                        contactViewModel.RequireAllInformation = true;
                        contactViewModel.ComputeRequiredInformationComplete();
                        // The entry is obtained from the locator under this id; ResetContacts
                        // later unregisters entries by their Key.
                        string id = contactViewModel.ViewModelId();
                        var accessControlViewModel = ViewModelLocator.Current.GetAccessControlViewModel(id);
                        accessControlViewModel.ContactViewModel = contactViewModel;
                        ContactsToAdd.Add(accessControlViewModel);
                    }
                    break;
            }
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    //
                    // Remove ContactsToAdd that no longer exist so list of contacts and list of ContactsToAdd stay 
                    // in sync.
                    // 
                    foreach (ContactViewModel contactViewModel in e.OldItems)
                    {
                        // Entries are matched by Contact.Id, and only the first match is removed.
                        // The break stops the loop right after RemoveAt, so the shifted indices do
                        // not matter.
                        for (int i = 0; i < ContactsToAdd.Count; i++)
                        {
                            if (ContactsToAdd[i].ContactViewModel.Contact.Id == contactViewModel.Contact.Id)
                            {
                                ContactsToAdd.RemoveAt(i);
                                break;
                            }
                        }
                    }
                    break;
            }
            // The list mutations above raise no ContactsToAdd notification, so the command is
            // re-queried here.
            AddToFolderCommand.RaiseCanExecuteChanged();
        }

        private void ResetContacts()
        {
            // Each entry is unregistered from the locator before the list is cleared.
            foreach (var accessControlViewModel in ContactsToAdd)
            {
                ViewModelLocator.Current.Unregister<AccessControlViewModel>(accessControlViewModel.Key);
            }
            ContactsToAdd.Clear();
            AddToFolderCommand.RaiseCanExecuteChanged();
        }

        public void CopyAccessControl(AccessControlViewModel source)
        {
            foreach (var acvm in ContactsToAdd)
            {
                // Skips the source itself, so an entry is never copied onto itself.
                if (acvm != source)
                {
                    acvm.CopyAccessControl(source);
                }
            }
        }

        #endregion

        #region SFViewModelBase Members

        protected override async Task InternalLoadAsync()
        {
            // 
            // Create a default AccessControlViewModel and use to copy values to ContactsToAdd entries when
            // AddToFolderCommand is called.
            // 
            CommonAccessControl = ViewModelLocator.Current.GetAccessControlViewModel("default");
            // The locator entry may hold values from an earlier use, so it is reset before the
            // defaults are applied.
            CommonAccessControl.Reset();
            CommonAccessControl.ApplyDefaults();
            CommonAccessControl.ApplyToAll = true;

            // Preferences are fetched only once and then kept until they are replaced through the
            // setter.
            if (Preferences == null)
            {
                Preferences = await MeldaRixClient.Accounts.GetPreferences().ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }
        }

        #endregion
    }
}
