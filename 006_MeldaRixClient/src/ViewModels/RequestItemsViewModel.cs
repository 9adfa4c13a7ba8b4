/*
 * Lets the user ask recipients to upload files into the folder held in Parent, in one of two ways.
 * RequestCommand sends a request through the Shares API to the contacts' email addresses, with the
 * subject and message. GenerateLinkCommand builds a Request-type Share from the contacts, creates
 * it, puts its URI on the clipboard and broadcasts it. A PropertyChanged handler and the
 * ContactsChanged override re-check both commands whenever their inputs change. Both execute paths
 * set IsBusy, leave a breadcrumb and run the API call inside SafeActionExecute, and Reset clears
 * the per-request state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Models;
using MeldaRix.Client.Core.Actions;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Core.Models.Helpers;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.Services;

namespace MeldaRix.Client.ViewModels
{
    public class RequestItemsViewModel : ShareBaseViewModel
    {
        #region Fields

        /// <summary>
        /// Set to true before the request call and back to false only after it returns, so it stays
        /// true when CreateRequest throws inside SafeActionExecute.
        /// </summary>
        private bool requestCommandFailed;

        private RelayCommand<string> addEmailAddressCommand;
        private RelayCommand requestCommand;
        private RelayCommand generateLinkCommand;

        private string subject;

        #endregion Fields

        #region Constructor

        public RequestItemsViewModel(IAppService appService)
            : base(appService)
        {
            #region Event Handling

            // The null checks cover notifications that arrive before the commands are assigned at
            // the end of this constructor.
            PropertyChanged += (sender, args) =>
            {
                switch (args.PropertyName)
                {
                    // Contacts and Subject are read only by CanExecuteRequestCommand, so only
                    // RequestCommand is refreshed for them.
                    case ("Contacts"):
                        if (RequestCommand != null)
                        {
                            RequestCommand.RaiseCanExecuteChanged();
                        }
                        break;
                    case ("Subject"):
                        if (RequestCommand != null)
                        {
                            RequestCommand.RaiseCanExecuteChanged();
                        }
                        break;
                    // Capabilities and Parent feed CanRequestFiles in both predicates, so both
                    // commands are refreshed.
                    case ("Capabilities"):
                        if (RequestCommand != null)
                        {
                            RequestCommand.RaiseCanExecuteChanged();
                        }
                        if (GenerateLinkCommand != null)
                        {
                            GenerateLinkCommand.RaiseCanExecuteChanged();
                        }
                        break;
                    case ("Parent"):
                        if (RequestCommand != null)
                        {
                            RequestCommand.RaiseCanExecuteChanged();
                        }
                        if (GenerateLinkCommand != null)
                        {
                            GenerateLinkCommand.RaiseCanExecuteChanged();
                        }
                        break;
                    // HasErrors is read by both predicates, and AppService supplies the current
                    // user's preferences to both.
                    case ("HasErrors"):
                    case ("AppService"):
                        if (RequestCommand != null)
                        {
                            RequestCommand.RaiseCanExecuteChanged();
                        }
                        if (GenerateLinkCommand != null)
                        {
                            GenerateLinkCommand.RaiseCanExecuteChanged();
                        }
                        break;
                }
            };

            #endregion

            #region Command Initializations

            // No CanExecute predicate is given, so this command is always enabled; invalid
            // addresses are filtered out when it runs.
            AddEmailAddressCommand = new RelayCommand<string>(ExecuteAddEmailAddressCommand);
            RequestCommand = new RelayCommand(ExecuteRequestCommand, CanExecuteRequestCommand);
            GenerateLinkCommand = new RelayCommand(ExecuteGenerateLinkCommand, CanExecuteGenerateLinkCommand);

            #endregion
        }

        /// <summary>
        /// Clears the parent, subject, contacts and message after the base state is reset;
        /// Contacts?.Clear does nothing when the collection is null.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            Parent = null;
            Subject = null;
            Contacts?.Clear();
            Message = null;
        }

        #endregion Constructor

        #region Commands

        public RelayCommand<string> AddEmailAddressCommand
        {
            get { return this.addEmailAddressCommand; }
            private set
            {
                if (this.addEmailAddressCommand != value)
                {
                    this.addEmailAddressCommand = value;
                    this.OnPropertyChanged("AddEmailAddressCommand");
                }
            }
        }

        [Interceptor]
        protected virtual void ExecuteAddEmailAddressCommand(string emailAddress)
        {
            // Addresses that fail WeakEmailValidation are ignored without raising an error.
            if (WeakEmailValidation.IsValidEmailAddress(emailAddress))
            {
                // The new Contact carries only the email, so ComposeShare aliases it by address
                // rather than by Id.
                var contactVM = ViewModelLocator.Current.GetContactViewModel(emailAddress);
                contactVM.Contact = new Contact()
                {
                    Email = emailAddress
                };
                Contacts.Add(contactVM);
            }
        }

        public bool RequestCommandFailed
        {
            get { return requestCommandFailed; }
            private set
            {
                if (requestCommandFailed != value)
                {
                    requestCommandFailed = value;
                    OnPropertyChanged("RequestCommandFailed");
                }
            }
        }

        public RelayCommand RequestCommand
        {
            get { return requestCommand; }
            private set
            {
                if (requestCommand != value)
                {
                    requestCommand = value;
                    OnPropertyChanged("RequestCommand");
                }
            }
        }
        
        [Interceptor]
        protected virtual async void ExecuteRequestCommand()
        {
            AppService.ReportingService.LeaveBreadcrumb(RequestItemsBreadcrumb.ViaMeldaRix.Breadcrumb);
            IsBusy = true;

            // Emails keeps only contacts with a non-empty Email, so address-book contacts known
            // only by Id are left out here, unlike in ComposeShare.
            var shareRequestParams = new ShareRequestParams()
            {
                CcSender = MessageOptions.SendMeACopy,
                Emails = Contacts.Where(x => !String.IsNullOrEmpty(x.Email)).Select(x => x.Email).ToList(),
                Subject = Subject,
                Body = Message,
                ExpirationDays = MessageOptions.SelectedExpirationOption.ExpirationDays,
                FolderId = Parent.Id,
                NotifyOnUpload = MessageOptions.NotifyMe,
                RequireLogin = MessageOptions.RequireRecipientLogin
            };

            await SafeActionExecute(async () =>
            {
                // Raising the flag before the call means any exception from CreateRequest leaves
                // it set.
                RequestCommandFailed = true;

                await AppService.MeldaRixClient.Shares.CreateRequest(shareRequestParams).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                RequestCommandFailed = false;

                // The recipient count is the filtered list; for example, three contacts, one
                // without an email, report 2.
                AppService.ReportingService.SendEvent(EventAction.GetRequestRecipients(shareRequestParams.Emails.Count()));
                AppService.ReportingService.StopAndSendTiming(EventTiming.GetRequestTiming(EventResult.Done));
                AppService.ReportingService.SendEvent(EventAction.GetRequestFinish(EventResult.Done));

                // Runs only when the request call returned without throwing, and tells listeners
                // which folder the request was made for.
                MessengerInstance.Send(new RequestFileCompleteMessage(Parent, true));
            }, RequestItemsBreadcrumb.ViaMeldaRix).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            IsBusy = false;
        }

        public bool CanExecuteRequestCommand()
        {
            // Short-circuits: with no errors and two contacts but a subject of "  ", the
            // whitespace check fails and CanRequestFiles is never called.
            var isPartiallyValid = !HasErrors && Contacts.Count > 0 && !string.IsNullOrWhiteSpace(Subject);
            // Folder permission is checked for ShareMode.Request against the current capabilities
            // and the account preferences.
            var isFullyValid = isPartiallyValid && ActionService.FolderActions.CanRequestFiles(Capabilities, Parent, ShareMode.Request, AppService.CurrentUser.Account.Preferences);

            return isFullyValid;
        }

        public RelayCommand GenerateLinkCommand
        {
            get { return generateLinkCommand; }
            private set
            {
                if (generateLinkCommand != value)
                {
                    generateLinkCommand = value;
                    OnPropertyChanged("GenerateLinkCommand");
                }
            }
        }

        [Interceptor]
        protected virtual async void ExecuteGenerateLinkCommand()
        {
            AppService.ReportingService.LeaveBreadcrumb(RequestItemsBreadcrumb.GenerateLink.Breadcrumb);
            IsBusy = true;

            // Composed before the call; the server's returned share then replaces it, so share.Uri
            // comes from the created share.
            var share = this.ComposeShare();

            await SafeActionExecute(async () =>
            {
                share = await AppService.MeldaRixClient.Shares.Create(share, MessageOptions.NotifyMe, false).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                // The clipboard service is optional; the completion message is still sent when it
                // is absent.
                if (AppService.ClipboardService != null)
                {
                    AppService.ClipboardService.SetUri(share.Uri);
                }

                // The generated URI is broadcast together with Parent as a one-element folder
                // array.
                MessengerInstance.Send(new LinkGenerationCompleteMessage(share.Uri, new Folder[] { Parent }));
            }, RequestItemsBreadcrumb.GenerateLink).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            IsBusy = false;
        }

        public bool CanExecuteGenerateLinkCommand()
        {
            // A link needs no contacts or subject, only no validation errors and permission for
            // ShareMode.GetRequestLink.
            var isPartiallyValid = !HasErrors;
            var isFullyValid = isPartiallyValid && ActionService.FolderActions.CanRequestFiles(Capabilities, Parent, ShareMode.GetRequestLink, AppService.CurrentUser.Account.Preferences);

            return isFullyValid;
        }
        
        #endregion Commands

        public string Subject
        {
            get { return subject; }
            set
            {
                if (subject != value)
                {
                    subject = value;
                    OnPropertyChanged("Subject");
                }
            }
        }

        /// <summary>
        /// Fixed at false; both execute paths take the expiration from
        /// MessageOptions.SelectedExpirationOption.
        /// </summary>
        protected internal override bool UseParentExpiration
        {
            get
            {
                return false;
            }
        }

        [Interceptor]
        protected Share ComposeShare()
        {
            // Each contact becomes an alias by email when one is present, otherwise by
            // address-book Id; contacts with neither are skipped.
            var aliases = new List<ShareAlias>();
            foreach (var contact in Contacts)
            {
                if (!String.IsNullOrEmpty(contact.Email))
                {
                    aliases.Add(new ShareAlias()
                    {
                        User = new User()
                        {
                            Email = contact.Email
                        }
                    });
                }
                else if (!String.IsNullOrEmpty(contact.Contact.Id))
                {
                    aliases.Add(new ShareAlias()
                    {
                        User = new User()
                        {
                            // ID will be sent instead of email for existing contacts from address book.
                            Id = contact.Contact.Id
                        }
                    });
                }
            }
            
            // Converts the selected number of expiration days into a nullable date for the share.
            DateTime? expiration = GetExpirationDate(MessageOptions.SelectedExpirationOption.ExpirationDays);

            // The share has type Request, and recipients see the RequireRecipientLogin option as
            // RequireUserInfo, while RequireLogin is always false here.
            var share = new Share()
            {
                ShareType = ObjectExtensions.ToSafeEnum<ShareType>(ShareType.Request),
                Recipients = aliases,
                Parent = new Item(){ Id = Parent.Id},
                ExpirationDate = expiration,
                RequireUserInfo = MessageOptions.RequireRecipientLogin,
                RequireLogin = false
            };

            return share;
        }

        [Interceptor]
        protected override void ContactsChanged()
        {
            base.ContactsChanged();

            if (RequestCommand != null)
            {
                RequestCommand.RaiseCanExecuteChanged();
            }
        }
    }
}
