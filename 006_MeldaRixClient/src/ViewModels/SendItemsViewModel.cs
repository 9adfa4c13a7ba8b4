/*
 * Drives a share dialog that delivers the current Items to recipients in three ways: an emailed
 * share, a generated share link that can go to the clipboard, and a two-step encrypted email that
 * is first created and then sent with a message item and attachments. Each action is an
 * AsyncRelayCommand whose CanExecute reads Contacts, Subject, HasErrors, capabilities or
 * encrypted-email state, and a PropertyChanged handler re-raises CanExecuteChanged when those
 * inputs change. Execute methods set IsBusy, report analytics, build request parameters from
 * MessageOptions, run the query inside SafeActionExecute and, on success, broadcast a completion
 * message through MessengerInstance.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Requests;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Models;
using MeldaRix.Client.Core.Actions;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Messages;
using MeldaRix.Client.Core.Models.Helpers;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.Core.Services.Connection;
using MeldaRix.Client.Services;
using MeldaRix.Client.ViewModels.Messages;

namespace MeldaRix.Client.ViewModels
{
	public class SendItemsViewModel : ShareBaseViewModel
	{
		private bool _useClipboardService;
		private RelayCommand<string> _addEmailAddressCommand;
		private bool _sendCommandFailed;
		private AsyncRelayCommand _sendCommand;
		private AsyncRelayCommand _generateLinkCommand;
		private bool _createEncryptedEmailCommandFailed;
		private AsyncRelayCommand _createEncryptedEmailCommand;
		private bool _sendEncryptedEmailCommandFailed;
		private AsyncRelayCommand _sendEncryptedEmailCommand;
		private string _subject;
		/// <summary>
		/// Optional validation hook; when set and it returns false, the send and both
		/// encrypted-email commands return before touching IsBusy or analytics.
		/// </summary>
		private Func<bool> _performValidation;
		/// <summary>
		/// Result of the create step; its url is the target of the later send step, so it must be
		/// filled before SendEncryptedEmailCommand can execute.
		/// </summary>
		private EncryptedEmail _encryptedEmail;
		private Item _encryptedEmailMessageItem;

		public SendItemsViewModel(IAppService appService)
			: base(appService)
		{
			// Maps each changed property to the commands whose CanExecute reads it, so the UI
			// re-queries only those. For example, a Subject change refreshes Send and
			// CreateEncryptedEmail because both require a non-blank subject. The null checks cover
			// notifications raised before the commands below are assigned.
			PropertyChanged += (sender, args) =>
			{
				switch (args.PropertyName)
				{
					case "HasErrors":
						if (SendCommand != null)
						{
							SendCommand.RaiseCanExecuteChanged();
						}
						if (GenerateLinkCommand != null)
						{
							GenerateLinkCommand.RaiseCanExecuteChanged();
						}
						if (CreateEncryptedEmailCommand != null)
						{
							CreateEncryptedEmailCommand.RaiseCanExecuteChanged();
						}
						if (SendEncryptedEmailCommand != null)
						{
							SendEncryptedEmailCommand.RaiseCanExecuteChanged();
						}
						break;
					case "Contacts":
						if (SendCommand != null)
						{
							SendCommand.RaiseCanExecuteChanged();
						}
						if (CreateEncryptedEmailCommand != null)
						{
							CreateEncryptedEmailCommand.RaiseCanExecuteChanged();
						}
						break;
					case "Subject":
						if (SendCommand != null)
						{
							SendCommand.RaiseCanExecuteChanged();
						}
						if (CreateEncryptedEmailCommand != null)
						{
							CreateEncryptedEmailCommand.RaiseCanExecuteChanged();
						}
						break;
					case "Capabilities":
						if (SendCommand != null)
						{
							SendCommand.RaiseCanExecuteChanged();
						}
						if (GenerateLinkCommand != null)
						{
							GenerateLinkCommand.RaiseCanExecuteChanged();
						}
						break;
					case "Parent":
						if (SendCommand != null)
						{
							SendCommand.RaiseCanExecuteChanged();
						}
						if (GenerateLinkCommand != null)
						{
							GenerateLinkCommand.RaiseCanExecuteChanged();
						}
						break;
					case "Items":
						if (SendCommand != null)
						{
							SendCommand.RaiseCanExecuteChanged();
						}
						if (GenerateLinkCommand != null)
						{
							GenerateLinkCommand.RaiseCanExecuteChanged();
						}
						break;
					// Both encrypted-email predicates read connection capabilities through
					// AppService, so a replaced AppService must re-evaluate them.
					case "AppService":
						if (CreateEncryptedEmailCommand != null)
						{
							CreateEncryptedEmailCommand.RaiseCanExecuteChanged();
						}
						if (SendEncryptedEmailCommand != null)
						{
							SendEncryptedEmailCommand.RaiseCanExecuteChanged();
						}
						break;
					// Sending needs EncryptedEmail and its url to be non-null, so a new create
					// result can enable the send command.
					case "EncryptedEmail":
						if (SendEncryptedEmailCommand != null)
						{
							SendEncryptedEmailCommand.RaiseCanExecuteChanged();
						}
						break;
					case "EncryptedEmailMessageItem":
						if (SendEncryptedEmailCommand != null)
						{
							SendEncryptedEmailCommand.RaiseCanExecuteChanged();
						}
						break;
				}
			};

			// The handler above is attached first, so later property changes reach commands as
			// soon as they exist.
			SendCommand = new AsyncRelayCommand(ExecuteSendCommand, CanExecuteSendCommand);
			GenerateLinkCommand = new AsyncRelayCommand(ExecuteGenerateLinkCommand, CanExecuteGenerateLinkCommand);
			AddEmailAddressCommand = new RelayCommand<string>(ExecuteAddEmailAddressCommand);
			CreateEncryptedEmailCommand = new AsyncRelayCommand(ExecuteCreateEncryptedEmailCommand, CanExecuteCreateEncryptedEmailCommand);
			SendEncryptedEmailCommand = new AsyncRelayCommand(ExecuteSendEncryptedEmailCommand, CanExecuteSendEncryptedEmailCommand);
			// Defaults to true, so a generated link is copied to the clipboard unless a caller
			// turns this off.
			UseClipboardService = true;
		}

		public bool UseClipboardService
		{
			get { return this._useClipboardService; }
			set {
				if (this._useClipboardService != value) {
					this._useClipboardService = value;
					OnPropertyChanged("UseClipboardService");
				}
			}
		}

		/// <summary>
		/// Restores the defaults of the regular send path; clearing Subject disables Send and
		/// CreateEncryptedEmail until a subject is entered again. The encrypted-email state is left
		/// as it is.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			SendCommandFailed = false;
			UseClipboardService = true;
			Subject = null;
		}

		public RelayCommand<string> AddEmailAddressCommand
		{
			get { return this._addEmailAddressCommand; }
			private set {
				if (this._addEmailAddressCommand != value) {
					this._addEmailAddressCommand = value;
					OnPropertyChanged("AddEmailAddressCommand");
				}
			}
		}

		[Interceptor]
		protected virtual void ExecuteAddEmailAddressCommand(string emailAddress)
		{
			// Addresses that fail validation are dropped without feedback, and no duplicate check
			// is made here before adding the contact.
			if (WeakEmailValidation.IsValidEmailAddress(emailAddress))
			{
				var contactViewModel = ViewModelLocator.Current.GetContactViewModel(emailAddress);
				contactViewModel.Contact = new Contact { Email = emailAddress };
				Contacts.Add(contactViewModel);
			}
		}

		public bool SendCommandFailed
		{
			get { return this._sendCommandFailed; }
			private set {
				if (this._sendCommandFailed != value) {
					this._sendCommandFailed = value;
					OnPropertyChanged("SendCommandFailed");
				}
			}
		}

		public AsyncRelayCommand SendCommand
		{
			get { return this._sendCommand; }
			private set {
				if (this._sendCommand != value) {
					this._sendCommand = value;
					OnPropertyChanged("SendCommand");
				}
			}
		}

		[Interceptor]
		protected virtual async Task ExecuteSendCommand()
		{
			// A false result from the hook cancels the send before any busy state or timing is
			// started.
			if (PerformValidation != null && !PerformValidation())
			{
				return;
			}

			AppService.ReportingService.LeaveBreadcrumb(SendItemsBreadcrumb.ViaMeldaRix.Breadcrumb);

			// IsBusy is cleared at the end of this method once SafeActionExecute has returned,
			// whether the send succeeded or not.
			IsBusy = true;
			if (MeldaRixAnalyticsService.UseDefaultTimings)
			{
				ReportingService.SendEvent(EventAction.GetShareByMeldaRixStart(Items));
				ReportingService.StartTiming(EventTiming.GetShareByMeldaRixTiming());
			}

			// Stream IDs are used only if every item has one. With link-to-latest on and items A
			// (StreamID s1) and B (StreamID null), the result is false, so both items are sent by
			// Id.
			var canLinkToLatestStreamID = MessageOptions.EffectiveLinkToLatest && !Items.Any(x => x.StreamID == null);

			// Contacts whose email is null or empty are skipped, so the recipient list can be
			// shorter than Contacts. UsesStreamIDs tells the server which kind of identifier Items
			// holds.
			var shareSendParams = new ShareSendParams
			{
				CcSender = MessageOptions.SendMeACopy,
				Emails = Contacts.Where(x => !string.IsNullOrEmpty(x.Contact.Email)).Select(x => x.Contact.Email).ToList(),
				Subject = Subject,
				Body = Message,
				ExpirationDays = MessageOptions.SelectedExpirationOption.ExpirationDays,
				NotifyOnDownload = MessageOptions.NotifyMe,
				RequireLogin = MessageOptions.RequireRecipientLogin,
				Items = Items.Select(x => canLinkToLatestStreamID ? x.StreamID : x.Id).ToList(),
				ShareAccessRight = MessageOptions.SelectedAccessRight,
				IsViewOnly = MessageOptions.EffectiveViewOnly,
				RequireUserInfo = false,
				SendAnon = MessageOptions.SendAnonymous,
				MaxDownloads = MessageOptions.MaxDownloads,
				UsesStreamIDs = canLinkToLatestStreamID,
			};

			await SafeActionExecute(async () =>
			{
				// The failure flag is raised before the query and lowered only after it completes.
				// If the query throws, the reset line never runs, and the flag drives the error
				// reporting after SafeActionExecute returns.
				SendCommandFailed = true;
				// The query is awaited twice: once to build it, because resolving the parent URI
				// is asynchronous, and once to execute it.
				await (await GetSendShareQuery(shareSendParams).ConfigureAwait(AppConfig.ContinueOnCapturedContext))
					.ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
				SendCommandFailed = false;
				if (MeldaRixAnalyticsService.UseDefaultTimings)
				{
					AppService.ReportingService.SendEvent(EventAction.GetShareRecipients(shareSendParams.Emails.Count()));
					AppService.ReportingService.StopAndSendTiming(EventTiming.GetShareByMeldaRixTiming(EventResult.Done));
					AppService.ReportingService.SendEvent(EventAction.GetShareByMeldaRixFinish(EventResult.Done));
				}
				
				MessengerInstance.Send(new SendItemsCompleteMessage(Items.Snapshot(), true));
			}, SendItemsBreadcrumb.ViaMeldaRix).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

			// Error analytics are sent only when the lambda stopped before clearing the flag.
			if (SendCommandFailed)
			{
				if (MeldaRixAnalyticsService.UseDefaultTimings)
				{
					// The error finish event is sent only when StopAndSendTiming returns a value.
					if (ReportingService.StopAndSendTiming(EventTiming.GetShareByMeldaRixTiming(EventResult.Error)).HasValue)
					{
						ReportingService.SendEvent(EventAction.GetShareByMeldaRixFinish(EventResult.Error));
					}
				}
			}

			IsBusy = false;
		}

		[Interceptor]
		protected async Task<IQuery<Share>> GetSendShareQuery(ShareSendParams shareSendParams)
		{
			// The request is built first; when a parent URI resolves, the query is redirected to
			// that base URI, otherwise the client's default is kept.
			var sendQuery = AppService.MeldaRixClient.Shares.CreateSend(shareSendParams);

			var parentUri = await GetParentUri().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

			if (parentUri != null)
			{
				sendQuery.WithBaseUri(parentUri);
			}

			return sendQuery;
		}

		public bool CanExecuteSendCommand()
		{
			// Requires no validation errors, at least one contact, a non-blank subject and share
			// permission for the folder and items. A contact with an empty email still counts
			// toward the minimum, though it is dropped from the request.
			return !HasErrors
				&& Contacts != null
				&& Contacts.Count > 0
				&& !string.IsNullOrWhiteSpace(Subject)
				&& ActionService.FolderActions.CanShare(Capabilities, Parent, Items);
		}

		public AsyncRelayCommand GenerateLinkCommand
		{
			get { return this._generateLinkCommand; }
			private set {
				if (this._generateLinkCommand != value) {
					this._generateLinkCommand = value;
					OnPropertyChanged("GenerateLinkCommand");
				}
			}
		}

		[Interceptor]
		protected virtual async Task ExecuteGenerateLinkCommand()
		{
			// Unlike the send path, the event and timing here are not gated by UseDefaultTimings.
			AppService.ReportingService.SendEvent(EventAction.GetShareByCopyLink(Items));
			AppService.ReportingService.StartTiming(EventTiming.GetShareByCopyLinkTiming());
			var result = await GenerateLinkAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
			// A null result means the operation did not succeed; the timing is still stopped, but
			// no link is copied and no message is sent.
			if (result == null)
			{
				AppService.ReportingService.StopAndSendTiming(EventTiming.GetShareByCopyLinkTiming());
			}
			else
			{
				// Both the URI and its string form are placed on the clipboard, and only when a
				// clipboard service is present.
				if (UseClipboardService && AppService.ClipboardService != null)
				{
					AppService.ClipboardService.SetUri(result.Uri);
					AppService.ClipboardService.SetText(result.Uri.ToString());
				}
				MessengerInstance.Send(new LinkGenerationCompleteMessage(result.Uri, Items.Snapshot()));
				AppService.ReportingService.StopAndSendTiming(EventTiming.GetShareByCopyLinkTiming());
			}
		}

		[Interceptor]
		public async Task<Share> GenerateLinkAsync()
		{
			// Cleared again before returning, on success and on failure alike.
			IsBusy = true;

			AppService.ReportingService.LeaveBreadcrumb(SendItemsBreadcrumb.GenerateLink.Breadcrumb);

			// Same rule as the send path: stream IDs are used only when link-to-latest is
			// effective and every item has one.
			var canLinkToLatestStreamID = MessageOptions.EffectiveLinkToLatest && !Items.Any(x => x.StreamID == null);

			// The expiration day count is turned into a date by GetExpirationDate. RequireLogin is
			// fixed to false here, and the recipient-login option is mapped to RequireUserInfo
			// instead. Each item is copied with only its chosen identifier and url.
			var share = new Share
			{
				ExpirationDate = GetExpirationDate(MessageOptions.SelectedExpirationOption.ExpirationDays),
				RequireLogin = false,
				MaxDownloads = MessageOptions.MaxDownloads,
				Items = Items.Select(x => new Item
				{
					Id = canLinkToLatestStreamID ? x.StreamID : x.Id,
					url = x.url,
				}).ToList(),
				ShareAccessRight = MessageOptions.SelectedAccessRight,
				IsViewOnly = MessageOptions.EffectiveViewOnly,
				RequireUserInfo = MessageOptions.RequireRecipientLogin,
				UsesStreamIDs = canLinkToLatestStreamID,
			};

			// On success the local share is replaced by the server's response; otherwise null is
			// returned, so callers never receive the unsent local object.
			var success = await SafeActionExecute(async () =>
			{
				share = await (await GetGenerateLinkQuery(share).ConfigureAwait(AppConfig.ContinueOnCapturedContext))
					.ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
			}, SendItemsBreadcrumb.GenerateLink).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

			IsBusy = false;

			return success ? share : null;
		}

		[Interceptor]
		protected async Task<IQuery<Share>> GetGenerateLinkQuery(Share share)
		{
			// NotifyMe is passed through, and the last argument is always false for link
			// generation.
			var shareQuery = AppService.MeldaRixClient.Shares.Create(share, MessageOptions.NotifyMe, false);

			var parentUri = await GetParentUri().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
			if (parentUri != null)
			{
				shareQuery.WithBaseUri(parentUri);
			}
			return shareQuery;
		}

		public bool CanExecuteGenerateLinkCommand()
		{
			// Uses the GetSendLink share mode and needs no contacts or subject, since a link has
			// no recipients.
			return !HasErrors && ActionService.FolderActions.CanShare(Capabilities, Parent, Items, ShareMode.GetSendLink);
		}

		public bool CreateEncryptedEmailCommandFailed
		{
			get { return this._createEncryptedEmailCommandFailed; }
			private set {
				if (this._createEncryptedEmailCommandFailed != value) {
					this._createEncryptedEmailCommandFailed = value;
					OnPropertyChanged("CreateEncryptedEmailCommandFailed");
				}
			}
		}

		public AsyncRelayCommand CreateEncryptedEmailCommand
		{
			get { return this._createEncryptedEmailCommand; }
			private set {
				if (this._createEncryptedEmailCommand != value) {
					this._createEncryptedEmailCommand = value;
					OnPropertyChanged("CreateEncryptedEmailCommand");
				}
			}
		}

		[Interceptor]
		protected virtual async Task ExecuteCreateEncryptedEmailCommand()
		{
			// Validation runs before anything else, as in the regular send.
			if (PerformValidation != null && !PerformValidation())
			{
				return;
			}

			AppService.ReportingService.LeaveBreadcrumb(SendItemsBreadcrumb.EncryptedEmail.Breadcrumb);

			IsBusy = true;
			if (MeldaRixAnalyticsService.UseDefaultTimings)
			{
				AppService.ReportingService.SendEvent(EventAction.GetCreateEncryptedEmailStart());
				AppService.ReportingService.StartTiming(EventTiming.GetCreateEncryptedEmailTiming());
			}

			// RequireUserInfo is always the inverse of RequireLogin, so exactly one is set: with
			// recipient login on, login is required and user info is not; with it off, user info
			// is required. Recipients with null or whitespace emails are skipped.
			var createParams = new EncryptedEmailCreateParams
			{
				NotifyOnUse = MessageOptions.NotifyMe,
				ToRecipients = Contacts.Where(c => !string.IsNullOrWhiteSpace(c.Contact.Email))
					.Select(c => new Principal {Email = c.Contact.Email}).ToList(),
				Subject = Subject,
				ExpirationDays = MessageOptions.SelectedExpirationOption.ExpirationDays,
				SendSeparateActivation = false,
				RequireLogin = MessageOptions.RequireRecipientLogin,
				RequireUserInfo = !MessageOptions.RequireRecipientLogin,
			};

			await SafeActionExecute(async () =>
			{
				CreateEncryptedEmailCommandFailed = true;
				// Assigning the result raises EncryptedEmail's change notification, which can
				// enable SendEncryptedEmailCommand once a message item is also set.
				EncryptedEmail =
					await GetCreateEncryptedEmailQuery(createParams).ExecuteAsync()
						.ConfigureAwait(AppConfig.ContinueOnCapturedContext);
				CreateEncryptedEmailCommandFailed = false;
				if (MeldaRixAnalyticsService.UseDefaultTimings)
				{
					AppService.ReportingService.SendEvent(EventAction.GetShareRecipients(createParams.ToRecipients.Count()));
					AppService.ReportingService.StopAndSendTiming(EventTiming.GetCreateEncryptedEmailTiming(EventResult.Done));
					AppService.ReportingService.SendEvent(EventAction.GetCreateEncryptedEmailFinish(EventResult.Done));
				}
				// Receivers get the created encrypted email, whose url the send step later
				// targets.
				MessengerInstance.Send(new CreateEncryptedEmailCompleteMessage(EncryptedEmail));
			}, SendItemsBreadcrumb.EncryptedEmail).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
		
			// Same failure-flag pattern as the regular send: error analytics are sent only if the
			// create did not complete.
			if (CreateEncryptedEmailCommandFailed)
			{
				if (MeldaRixAnalyticsService.UseDefaultTimings)
				{
					if (AppService.ReportingService.StopAndSendTiming(EventTiming.GetCreateEncryptedEmailTiming(EventResult.Error)).HasValue)
					{
						AppService.ReportingService.SendEvent(EventAction.GetCreateEncryptedEmailFinish(EventResult.Error));
					}
				}
			}

			IsBusy = false;
		}
		
		[Interceptor]
		protected IQuery<EncryptedEmail> GetCreateEncryptedEmailQuery(EncryptedEmailCreateParams createParams)
		{
			// Unlike the share queries, no parent base URI is applied to this request.
			return AppService.MeldaRixClient.EncryptedEmails.Create(createParams);
		}

		public bool CanExecuteCreateEncryptedEmailCommand()
		{
			// Beyond the contact and subject checks, the connection must advertise the
			// SendEncryptedEmail capability flag.
			return !HasErrors
				&& Contacts != null
				&& Contacts.Count > 0
				&& !string.IsNullOrWhiteSpace(Subject)
				&& AppService.ConnectionService.ConnectionCapabilities.HasFlag(ConnectionCapability.SendEncryptedEmail);
		}
		
		public bool SendEncryptedEmailCommandFailed
		{
			get { return this._sendEncryptedEmailCommandFailed; }
			private set {
				if (this._sendEncryptedEmailCommandFailed != value) {
					this._sendEncryptedEmailCommandFailed = value;
					OnPropertyChanged("SendEncryptedEmailCommandFailed");
				}
			}
		}

		public AsyncRelayCommand SendEncryptedEmailCommand
		{
			get { return this._sendEncryptedEmailCommand; }
			private set {
				if (this._sendEncryptedEmailCommand != value) {
					this._sendEncryptedEmailCommand = value;
					OnPropertyChanged("SendEncryptedEmailCommand");
				}
			}
		}

		[Interceptor]
		protected virtual async Task ExecuteSendEncryptedEmailCommand()
		{
			if (PerformValidation != null && !PerformValidation())
			{
				return;
			}

			AppService.ReportingService.LeaveBreadcrumb(SendItemsBreadcrumb.EncryptedEmail.Breadcrumb);

			IsBusy = true;
			if (MeldaRixAnalyticsService.UseDefaultTimings)
			{
				ReportingService.SendEvent(EventAction.GetShareByEncryptedEmailStart(Items));
				ReportingService.StartTiming(EventTiming.GetShareByEncryptedEmailTiming());
			}

			// The message item becomes the email body, and the current Items go along as
			// attachments.
			var sendParams = new EncryptedEmailSendParams
			{
				Message = EncryptedEmailMessageItem,
				Attachments = Items,
			};

			await SafeActionExecute(async () =>
			{
				SendEncryptedEmailCommandFailed = true;
				// Targets the url returned by the create step; CanExecute requires it, but a
				// direct call without that check would dereference EncryptedEmail here.
				await GetSendEncryptedEmailQuery(EncryptedEmail.url, sendParams).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
				SendEncryptedEmailCommandFailed = false;
				if (MeldaRixAnalyticsService.UseDefaultTimings)
				{
					AppService.ReportingService.StopAndSendTiming(EventTiming.GetShareByEncryptedEmailTiming(EventResult.Done));
					AppService.ReportingService.SendEvent(EventAction.GetShareByEncryptedEmailFinish(EventResult.Done));
				}
				MessengerInstance.Send(new SendEncryptedEmailCompleteMessage());
			}, SendItemsBreadcrumb.EncryptedEmail).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

			// The error timing is reported only when the send did not reach the reset of its
			// failure flag.
			if (SendEncryptedEmailCommandFailed)
			{
				if (MeldaRixAnalyticsService.UseDefaultTimings)
				{
					if (ReportingService.StopAndSendTiming(EventTiming.GetShareByEncryptedEmailTiming(EventResult.Error)).HasValue)
					{
						ReportingService.SendEvent(EventAction.GetShareByEncryptedEmailFinish(EventResult.Error));
					}
				}
			}

			IsBusy = false;
		}

		[Interceptor]
		protected IQuery GetSendEncryptedEmailQuery(Uri url, EncryptedEmailSendParams sendParams)
		{
			return AppService.MeldaRixClient.EncryptedEmails.Send(url, sendParams);
		}

		public bool CanExecuteSendEncryptedEmailCommand()
		{
			// Enabled only after a successful create with a url and once a message item has been
			// chosen, and only on connections that advertise encrypted email.
			return !HasErrors
				&& EncryptedEmail != null
				&& EncryptedEmail.url != null
				&& EncryptedEmailMessageItem != null
				&& AppService.ConnectionService.ConnectionCapabilities.HasFlag(ConnectionCapability.SendEncryptedEmail);
		}

		public string Subject
		{
			get { return this._subject; }
			set {
				if (this._subject != value) {
					this._subject = value;
					OnPropertyChanged("Subject");
				}
			}
		}

		public Func<bool> PerformValidation
		{
			get { return this._performValidation; }
			set {
				if (this._performValidation != value) {
					this._performValidation = value;
					OnPropertyChanged("PerformValidation");
				}
			}
		}

		public EncryptedEmail EncryptedEmail
		{
			get { return this._encryptedEmail; }
			set {
				if (this._encryptedEmail != value) {
					this._encryptedEmail = value;
					OnPropertyChanged("EncryptedEmail");
				}
			}
		}
		
		public Item EncryptedEmailMessageItem
		{
			get { return this._encryptedEmailMessageItem; }
			set {
				if (this._encryptedEmailMessageItem != value) {
					this._encryptedEmailMessageItem = value;
					OnPropertyChanged("EncryptedEmailMessageItem");
				}
			}
		}

		/// <summary>
		/// Refreshes only SendCommand; the "Contacts" case in the constructor's handler also covers
		/// CreateEncryptedEmailCommand when that property notification is raised.
		/// </summary>
		protected override void ContactsChanged()
		{
			base.ContactsChanged();
			if (SendCommand != null)
			{
				SendCommand.RaiseCanExecuteChanged();
			}
		}
	}
}
