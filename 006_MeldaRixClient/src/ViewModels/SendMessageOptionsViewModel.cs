/*
 * Holds the choices a user makes before sending or requesting items, such as copy and notify
 * flags, recipient login, expiration, download limit, link-to-latest, access right and email
 * encryption. LoadAsync fills in the user and account preferences first, then the access-right
 * list, then resets every option, because the defaults read both. Several read-only properties are
 * computed from account preferences, SendType and SelectedAccessRight, so setters and loaders
 * re-raise their change notifications by hand. The server's access rights are kept in two private
 * lists, and AccessRights is synced to one of them according to HasAccessRightsCapability and
 * ShareActionType. CopyOptionsTo moves the whole state into another instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AutoNotifier;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Entities.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Models;
using MeldaRix.Client.Services;

namespace MeldaRix.Client.ViewModels
{
	public class SendMessageOptionsViewModel : SFViewModelBase
	{
		/// <summary>
		/// The first entry, -1, equals DefaultMaxDownloads, so the default value is always one of
		/// the listed options.
		/// </summary>
		public static readonly int[] DefaultMaxDownloadOptions = {-1, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10};
		public ObservableCollection<ShareExpiration> ExpirationOptions { get; } = new ObservableCollection<ShareExpiration>();
		public ObservableCollection<ShareAccessRight> AccessRights { get; } = new ObservableCollection<ShareAccessRight>();

		protected const bool DefaultSendMeACopy = false;
		protected const bool DefaultNotifyMe = false;
		protected const bool DefaultSendAnonymous = false;
		protected const bool DefaultRequireRecipientLogin = false;
		protected const int DefaultMaxDownloads = -1;
		protected const bool DefaultLinkToLatest = true;
		protected const bool DefaultEncryptEmail = false;

		private IAppService mobileAppService;
		private User user;
		private SendType sendType = SendType.SendFile;
		private bool sendMeACopy = DefaultSendMeACopy;
		private bool notifyMe = DefaultNotifyMe;
		private bool sendAnonymous = DefaultSendAnonymous;
		private bool requireRecipientLogin;
		private ShareExpiration selectedExpirationOption;
		private bool linkToLatest = DefaultLinkToLatest;
		private bool supportsFileVersioning = true;
		private ShareAccessRight selectedAccessRight = null;
		private IEnumerable<int> maxDownloadOptions;
		private int maxDownloads = DefaultMaxDownloads;
		private bool encryptEmail;
		/// <summary>
		/// Holds the same feed as emailAccessRights minus any RequestFiles entry; it is what
		/// AccessRights shows when email sharing is not in use.
		/// </summary>
		private List<ShareAccessRight> linkAccessRights = new List<ShareAccessRight>();
		private List<ShareAccessRight> emailAccessRights = new List<ShareAccessRight>();
		private ShareActionType shareActionType = ShareActionType.SendEmailAndShare;
		private bool saveExpirationOptions = true;
		private bool hasAccessRightsCapability = true;

		public SendMessageOptionsViewModel(IAppService appService)
			: base(appService)
		{
			// SupportsAccessRights depends on AccessRights.Count, so every sync of the collection
			// re-raises it.
			AccessRights.CollectionChanged += AccessRightOptions_CollectionChanged;

			// this is because the XAML binding is loaded 
			// using a built-in ViewModel with a generic IAppService
			MobileAppService = appService;
		}

		public IAppService MobileAppService
		{
			get { return mobileAppService; }
			protected set
			{
				if (mobileAppService == value) return;
				mobileAppService = value;

				OnPropertyChanged(nameof(MobileAppService));
			}
		}

		private void AccessRightOptions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// for now let's just ALWAYS notify that access rights related to available options have changed
			OnPropertyChanged(nameof(SupportsAccessRights));
		}

		public async Task LoadAsync()
		{
			IsBusy = true;

			// we want this to be defaulted to true, always
			// and always at least reset if this ViewModel
			// was previously used
			SaveExpirationOptions = true;

			await LoadUserAsync();

			await LoadAccessRightOptionsAsync();

			// Runs after both loads because it picks SelectedAccessRight out of AccessRights and
			// builds expiration options from the loaded preferences.
			LoadDefaults();

			IsBusy = false;
			IsLoaded = true;
		}

		protected virtual void LoadDefaults()
		{
			// reset everything to defaults
			SendMeACopy = DefaultSendMeACopy;
			NotifyMe = DefaultNotifyMe;
			SendAnonymous = DefaultSendAnonymous;
			// The setter ORs in the login requirement from preferences for the current SendType,
			// so this reset leaves the flag true whenever that requirement applies.
			RequireRecipientLogin = DefaultRequireRecipientLogin;
			MaxDownloads = DefaultMaxDownloads;
			MaxDownloadOptions = DefaultMaxDownloadOptions;
			EncryptEmail = DefaultEncryptEmail;

			// weird to automatically set the direction
			// to download, but it's default behavior 
			// so we'll go with it
			LinkToLatest = EnableLinkToLatest;
			// Becomes null if the list holds no Download right; the setter may then force
			// RequireRecipientLogin back to true.
			SelectedAccessRight = AccessRights.FirstOrDefault(i => i.AccessRightType == ShareAccessRightType.Download);

			// expiration options
			if (User?.Account?.Preferences != null)
			{
				// Falls back to 366 days when the preference has no maximum; the tuple gives the
				// option list and the option to preselect. Without preferences the expiration
				// options keep their earlier contents.
				var expirationOptionsTuple = ShareExpiration.GetExpirationOptions(User.Account.Preferences.ShareIDMaxExpirationDays ?? 366);
				ExpirationOptions.SyncWith(expirationOptionsTuple.Item1);
				SelectedExpirationOption = expirationOptionsTuple.Item2;
			}
		}

		protected async Task LoadUserAsync()
		{
			// With no current user the method returns before re-raising the preference properties.
			User = AppService.CurrentUser;
			if (null == User)
			{
				return;
			}

			await SafeActionExecute(async () =>
			{
				if (User.Account == null)
				{
					// A missing account is fetched with its security settings and preferences
					// expanded in one request; an account without preferences only fetches
					// preferences. Both write into the shared User object.
					User.Account = await MeldaRixClient.Accounts
						.Get()
						.Expand(nameof(Account.MobileSecuritySettings)+","+nameof(Account.Preferences))
						.ExecuteAsync()
						.ConfigureAwait(AppConfig.ContinueOnCapturedContext);
				}
				else if (User.Account.Preferences == null)
				{
					User.Account.Preferences = await MeldaRixClient.Accounts
						.GetPreferences()
						.ExecuteAsync()
						.ConfigureAwait(AppConfig.ContinueOnCapturedContext);
				}
			}, SendItemsBreadcrumb.Load).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

			// Needed because filling in Account or Preferences mutates the same User instance, and
			// the User setter only raises these notifications when the reference changes.
			RaisePreferencePropertiesChanged();
		}

		/// <summary>
		/// Re-raises every property derived from the account preferences; none of them has its own
		/// backing field.
		/// </summary>
		private void RaisePreferencePropertiesChanged()
		{
			OnPropertyChanged(nameof(EnableViewOnly));
			OnPropertyChanged(nameof(RequireLoginOnDownload));
			OnPropertyChanged(nameof(RequireLoginOnUpload));
			OnPropertyChanged(nameof(EffectiveViewOnly));
			OnPropertyChanged(nameof(EnableLinkToLatest));
			OnPropertyChanged(nameof(EffectiveLinkToLatest));
			OnPropertyChanged(nameof(EnableEncryptedEmail));
		}

		private async Task LoadAccessRightOptionsAsync()
		{
			// The server is asked only while the list is empty, so reloading or a list copied in
			// by CopyOptionsTo skips the request.
			if (AccessRights.Count > 0)
			{
				return;
			}

			await SafeActionExecute(async () =>
			{
				var shareAccessRights = await MeldaRixClient.Shares.GetAccessRights(ShareActionType.SendEmailAndShare).ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
				emailAccessRights = shareAccessRights.Feed.ToList();
				linkAccessRights = emailAccessRights.Where(i => i.AccessRightType != ShareAccessRightType.RequestFiles).ToList();

				// Picks the list by the same rule as UpdateAccessRights.
				AccessRights.SyncWith(HasAccessRightsCapability && shareActionType == ShareActionType.SendEmailAndShare
					? emailAccessRights
					: linkAccessRights);
			}, SendItemsBreadcrumb.LoadIrm).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
		}

		/// <summary>
		/// Order matters: User and SendType are set before RequireRecipientLogin because its setter
		/// reads them, and AccessRights before SelectedAccessRight. The private lists are copied so
		/// later changes to either instance stay separate, while MaxDownloadOptions is shared by
		/// reference.
		/// </summary>
		public void CopyOptionsTo(SendMessageOptionsViewModel vm)
		{
			vm.IsLoaded = IsLoaded;
			vm.User = User;
			vm.SendType = SendType;
			vm.SendMeACopy = SendMeACopy;
			vm.NotifyMe = NotifyMe;
			vm.SendAnonymous = SendAnonymous;
			vm.RequireRecipientLogin = RequireRecipientLogin;
			vm.ExpirationOptions.SyncWith(ExpirationOptions);
			vm.SelectedExpirationOption = SelectedExpirationOption;
			vm.LinkToLatest = LinkToLatest;
			vm.SupportsFileVersioning = SupportsFileVersioning;
			vm.MaxDownloadOptions = MaxDownloadOptions;
			vm.MaxDownloads = MaxDownloads;
			vm.SaveExpirationOptions = SaveExpirationOptions;
			vm.ShareActionType = ShareActionType;
			vm.emailAccessRights = new List<ShareAccessRight>(emailAccessRights);
			vm.linkAccessRights = new List<ShareAccessRight>(linkAccessRights);
			vm.AccessRights.SyncWith(AccessRights);
			vm.SelectedAccessRight = SelectedAccessRight;
			vm.HasAccessRightsCapability = HasAccessRightsCapability;
			vm.EncryptEmail = EncryptEmail;
		}

		protected internal User User
		{
			get { return user; }
			private set
			{
				if (user == value) return;

				user = value;

				RaisePreferencePropertiesChanged();
				OnPropertyChanged(nameof(User));
			}
		}

		public SendType SendType
		{
			get { return sendType; }
			set
			{
				// Dependent notifications below are raised whether or not the value changed.
				Set(ref sendType, value);

				OnPropertyChanged(nameof(SupportsAccessRights));
				OnPropertyChanged(nameof(EnableLinkToLatest));

				var requestItems = value == SendType.RequestItems;
				if (requestItems)
				{
					OnPropertyChanged(nameof(RequireLoginOnUpload));

					// Switching to RequestItems can turn the login requirement on, but switching
					// away never turns it off.
					if (RequireLoginOnUpload)
					{
						RequireRecipientLogin = true;
					}
				}
			}
		}

		[AutoNotifierChanged(nameof(UpdateAccessRights))]
		public ShareActionType ShareActionType
		{
			get { return shareActionType; }
			set
			{
				if (shareActionType.Equals(value)) return;

				shareActionType = value;
				OnPropertyChanged(nameof(ShareActionType));
				// Changing the action type re-syncs AccessRights to the email or the link list.
				UpdateAccessRights();
			}
		}

		public bool EnableViewOnly
		{
			get { return User?.Account?.Preferences?.EnableViewOnly == true; }
		}

		public bool SendMeACopy
		{
			get { return sendMeACopy; }
			set
			{
				if (sendMeACopy == value) return;
				sendMeACopy = value;

				OnPropertyChanged(nameof(SendMeACopy));
			}
		}

		public bool NotifyMe
		{
			get { return notifyMe; }
			set
			{
				if (notifyMe == value) return;
				notifyMe = value;

				OnPropertyChanged(nameof(NotifyMe));
			}
		}

		public bool SendAnonymous
		{
			get { return sendAnonymous; }
			set
			{
				if (sendAnonymous == value) return;
				sendAnonymous = value;

				OnPropertyChanged(nameof(SendAnonymous));
			}
		}

		public bool RequireRecipientLogin
		{
			get { return requireRecipientLogin; }
			set
			{
				// The requested value is ORed with the requirement for the current SendType, so it
				// cannot be cleared while that applies. For example, with RequestItems and
				// RequireLoginOnUpload true, setting false still stores true.
				bool originalValue;
				if (SendType == SendType.RequestItems)
				{
					originalValue = RequireLoginOnUpload | value;
				}
				else
				{
					originalValue = RequireLoginOnDownload | value;
				}

				Set(ref requireRecipientLogin, originalValue);
			}
		}

		public bool RequireLoginOnDownload
		{
			get
			{
				var selection = SelectedAccessRight?.AccessRightType.Enum;
				// Selecting RequestFiles always requires login, whatever the preference says.
				if (selection == ShareAccessRightType.RequestFiles)
				{
					return true;
				}

				return User?.Account?.Preferences?.RequireLoginOnDownload == true;
			}
		}

		public bool RequireLoginOnUpload
		{
			// Always false unless items are being requested.
			get { return SendType == SendType.RequestItems && User?.Account?.Preferences?.RequireLoginOnUpload == true; }
		}

		public bool EffectiveViewOnly
		{
			get
			{
				// True only when view-only is enabled, SendType is SendFile or SendMixed, and the
				// selected right is ViewOnly; a null selection gives false.
				if (!EnableViewOnly
					|| !(SendType == SendType.SendFile || SendType == SendType.SendMixed))
				{
					return false;
				}

				var selection = SelectedAccessRight;
				if (selection == null)
				{
					return false;
				}

				var accessType = selection.AccessRightType.Enum;
				if (accessType != ShareAccessRightType.ViewOnly)
				{
					return false;
				}

				return accessType == ShareAccessRightType.ViewOnly;
			}
		}

		public ShareExpiration SelectedExpirationOption
		{
			get { return selectedExpirationOption; }

			set
			{
				if (selectedExpirationOption != value)
				{
					selectedExpirationOption = value;
					OnPropertyChanged(nameof(SelectedExpirationOption));
				}
			}
		}

		[AutoNotifierChanged(nameof(UpdateAccessRights))]
		public bool HasAccessRightsCapability
		{
			get { return hasAccessRightsCapability; }
			set
			{
				if (hasAccessRightsCapability == value) return;

				hasAccessRightsCapability = value;
				OnPropertyChanged(nameof(HasAccessRightsCapability));
				UpdateAccessRights();
			}
		}

		private void UpdateAccessRights()
		{
			// The email list, which may include RequestFiles, is used only when both conditions
			// hold; otherwise the link list without it is shown.
			if (HasAccessRightsCapability && ShareActionType == ShareActionType.SendEmailAndShare)
			{
				AccessRights.SyncWith(emailAccessRights);
			}
			else
			{
				AccessRights.SyncWith(linkAccessRights);
			}
		}

		/// <summary>
		/// A choice is offered only for SendFile and only when there is more than one right to pick
		/// from.
		/// </summary>
		public bool SupportsAccessRights => SendType == SendType.SendFile && AccessRights.Count > 1;

		public ShareAccessRight SelectedAccessRight
		{
			get { return selectedAccessRight; }
			set
			{
				// When the selection changes, a right that needs login forces
				// RequireRecipientLogin on; it is never cleared here.
				if (Set(ref selectedAccessRight, value))
				{
					OnPropertyChanged(nameof(RequireLoginOnDownload));
					if (RequireLoginOnDownload)
					{
						RequireRecipientLogin = true;
					}
				}
			}
		}

		public bool LinkToLatest
		{
			get { return linkToLatest; }
			set
			{
				if (linkToLatest == value) return;
				linkToLatest = value;

				// EffectiveLinkToLatest depends on this value, so it is raised too.
				OnPropertyChanged(nameof(EffectiveLinkToLatest));
				OnPropertyChanged(nameof(LinkToLatest));
			}
		}

		public bool EnableLinkToLatest
		{
			get
			{
				// For example, RequestItems or an account with IsFINRA set gives false even when
				// versioning is supported.
				return SupportsFileVersioning
					&& (SendType == SendType.SendMixed || SendType == SendType.SendFile)
					&& User?.Account?.Preferences?.IsFINRA != true;
			}
		}

		public bool SupportsFileVersioning
		{
			get { return supportsFileVersioning; }
			set
			{
				if (supportsFileVersioning == value)
				{
					return;
				}

				supportsFileVersioning = value;

				OnPropertyChanged(nameof(EnableLinkToLatest));
				OnPropertyChanged(nameof(EffectiveLinkToLatest));

				OnPropertyChanged(nameof(SupportsFileVersioning));
			}
		}

		public bool EffectiveLinkToLatest
		{
			get
			{
				// The stored LinkToLatest is kept while disabled, so the user's choice comes back
				// once it is allowed again.
				return LinkToLatest && EnableLinkToLatest;
			}
		}

		public int MaxDownloads
		{
			get { return maxDownloads; }
			set
			{
				if (maxDownloads == value)
				{
					return;
				}

				maxDownloads = value;
				OnPropertyChanged(nameof(MaxDownloads));
			}
		}

		public IEnumerable<int> MaxDownloadOptions
		{
			get { return maxDownloadOptions; }
			set
			{
				// Compares references, so assigning the same static array again raises nothing.
				if (maxDownloadOptions == value)
				{
					return;
				}

				maxDownloadOptions = value;
				OnPropertyChanged(nameof(MaxDownloadOptions));
			}
		}

		/// <summary>
		/// Stays false until user and preferences are loaded.
		/// </summary>
		public bool EnableEncryptedEmail => User?.Account?.Preferences?.EnableEncryptedEmailForOutlookPlugin == true;

		public bool EncryptEmail
		{
			get { return encryptEmail; }
			set
			{
				if (encryptEmail == value)
				{
					return;
				}

				encryptEmail = value;
				OnPropertyChanged(nameof(EncryptEmail));
			}
		}

		/// <summary>
		/// LoadAsync resets this to true on each load, and CopyOptionsTo carries the current value
		/// over.
		/// </summary>
		internal bool SaveExpirationOptions
		{
			get { return saveExpirationOptions; }
			set
			{
				if (saveExpirationOptions == value)
				{
					return;
				}

				saveExpirationOptions = value;
				OnPropertyChanged(nameof(SaveExpirationOptions));
			}
		}
	}
}
