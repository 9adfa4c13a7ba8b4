/*
 * Backs the settings screen. It copies the current local user's preferences into bindable
 * properties and tracks whether any of them changed since the last load or save, using IsDefault.
 * LoadAsync has to run first: it sets IsDefault to true, fills every property and only then sets
 * IsLoaded, so the assignments made while loading do not count as edits. SaveSettingsAsync copies
 * the edited values onto the user through UpdateLocalUserProperties, persists the user and resets
 * IsDefault. Clearing the offline cache cancels downloads, deletes the user's local storage,
 * recounts offline files and unlinks local paths in folder view models. The PIN is hashed with
 * BCrypt when saved and checked against that hash when verified.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoNotifier;
using BCrypt.Net;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Models.Helpers;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.Messages;
using MeldaRix.Client.Services;
using MeldaRix.Client.Sync;
using MeldaRix.Client.Sync.AppModel;
using MeldaRix.Client.Sync.Services;
using MeldaRix.Client.ViewModels.Services;

#endregion

namespace MeldaRix.Client.ViewModels
{
    public class SettingsViewModel : SFViewModelBase
    {
        /// <summary>
        /// True while the properties still match what was last loaded or saved. OnSettingChanged
        /// clears it after load, and both SaveSettingsAsync and UpdateLocalUserProperties return
        /// early while it is true.
        /// </summary>
        private bool isDefault;
        private ILocalUser localUser;
        private RelayCommand clearOfflineCacheCommand;
        private string alias;
        private bool adminCanCacheCredentials;
        private bool canCacheCredentials;
        private bool enableOfflineCache;
        private bool cellularDataTransferEnabled;
        private bool pinLockRequired;
        /// <summary>
        /// Null until LoadAsync copies the user's value; EnablePasscode treats null the same as
        /// Off.
        /// </summary>
        private PinLockType? pinLockType = null;
        private int offlineFileCount;
        private long offlineFileSizeBytes;
        private AccountViewModel currentAccount;

        public SettingsViewModel(IAppService appService)
            : base(appService)
        {
            this.ClearOfflineCacheCommand = new RelayCommand(this.ExecuteClearOfflineCacheCommand);
        }

        public bool IsDefault
        {
            get { return this.isDefault; }

            protected set
            {
                if (this.isDefault != value)
                {
                    this.isDefault = value;
                    OnPropertyChanged("IsDefault");
                }
            }
        }

        public ILocalUser LocalUser
        {
            get
            {
                return this.localUser;
            }

            set
            {
                if (this.localUser != value)
                {
                    this.localUser = value;
                    // Email, StorageUsed, StorageUsedPercent and HasQuota are all computed from
                    // the user, so their bindings are refreshed along with LocalUser itself.
                    OnPropertyChanged("Email");
                    OnPropertyChanged("StorageUsed");
                    OnPropertyChanged("StorageUsedPercent");
                    OnPropertyChanged("HasQuota");
                    OnPropertyChanged("LocalUser");
                }
            }
        }

        public RelayCommand ClearOfflineCacheCommand
        {
            get
            {
                return this.clearOfflineCacheCommand;
            }

            set
            {
                if (this.clearOfflineCacheCommand != value)
                {
                    this.clearOfflineCacheCommand = value;
                    OnPropertyChanged("ClearOfflineCacheCommand");
                }
            }
        }

        /// <summary>
        /// RelayCommand is given this void method, so running the command only starts
        /// ClearOfflineCacheAsync and does not wait for it to finish.
        /// </summary>
        [Interceptor]
        private async void ExecuteClearOfflineCacheCommand()
        {
            await ClearOfflineCacheAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);            
        }

        [Interceptor]
        public async Task ClearOfflineCacheAsync()
        {
            // The count is read before anything is deleted or recounted, because the closing
            // message reports whether files existed before clearing. For example, with 3 cached
            // files the message carries true even though the count is recalculated afterwards.
            var filesCount = this.OfflineFileCount;

            this.AppService.ReportingService.SendEvent(EventAction.GetRemoveCachedFiles());

            // In-flight downloads are stopped before the storage they write into is deleted.
            await ServiceLocator.Current.GetInstance<BaseSyncService>().CancelAllDownloads(true).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            await this.AppService.LocalStorageService.DeleteUserStorage(this.AppService.CurrentUser).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            // Refreshes OfflineFileCount and OfflineFileSizeBytes from whatever the item service
            // now reports as offline.
            await this.CalculateOfflineFileDataAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            // Each FolderViewModel instance has its children unlinked from deleted local files and
            // their sync reason reset; children whose Item is not an ILocalItem are filtered out
            // by OfType.
            foreach (var folderViewModel in ServiceLocator.Current.GetAllInstances<FolderViewModel>())
            {
                var items = folderViewModel.Children.Select(i => i.Item).OfType<ILocalItem>();

                foreach (var localItem in items)
                {
                    localItem.LocalFilePath = null;
                    localItem.SyncReason = SyncReason.None;
                }
            }

            // The flag is true only when the pre-clear count was above zero.
            this.MessengerInstance.Send(new OfflineCacheClearedMessage(filesCount > 0));
        }
        
        /// <summary>
        /// Deletes the stored credential at the user's token path and then forgets that path.
        /// LocalUser must already be set, because it is dereferenced without a check.
        /// </summary>
        public void ClearCredentialCache()
        {
            ServiceLocator.Current.GetInstance<ICredentialStorageProvider>().DeleteCredentialById(this.LocalUser.OAuthTokenPath);
            this.LocalUser.OAuthTokenPath = null;
        }

        public string Email
        {
            get
            {
                // Null until a user has been loaded.
                return this.LocalUser?.Username;
            }
        }   

        public string Alias
        {
            get
            {
                // An alias that is null, empty or whitespace falls back to Email.
                // UpdateLocalUserProperties writes this getter's result back to the user, so an
                // empty alias is saved as the email.
                return string.IsNullOrWhiteSpace(alias) ? this.Email : this.alias;
            }

            set
            {
                // OnSettingChanged runs only when Set reports that the value actually changed.
                if (Set(ref this.alias, value))
                {
                    this.OnSettingChanged();
                }                
            }
        }

        [AutoNotifierChanged("OnSettingChanged")]
        public bool AdminCanCacheCredentials
        {
            get
            {
                return this.adminCanCacheCredentials;
            }

            set
            {
                if (this.adminCanCacheCredentials != value)
                {
                    this.adminCanCacheCredentials = value;
                    this.OnPropertyChanged("AdminCanCacheCredentials");
                    this.OnSettingChanged();
                }
            }
        }
        
        [AutoNotifierChanged("OnSettingChanged")]
        public bool CanCacheCredentials
        {
            get
            {
                return this.canCacheCredentials;
            }

            set
            {
                if (this.canCacheCredentials != value)
                {
                    this.canCacheCredentials = value;
                    this.OnPropertyChanged("CanCacheCredentials");
                    this.OnSettingChanged();
                }
            }
        }

        [AutoNotifierChanged("OnEnableOfflineCacheChanged")]
        public bool EnableOfflineCache
        {
            get
            {
                return this.enableOfflineCache;
            }

            set
            {
                if (this.enableOfflineCache != value)
                {
                    this.enableOfflineCache = value;
                    this.OnPropertyChanged("EnableOfflineCache");
                    this.OnEnableOfflineCacheChanged();
                }
            }
        }

        /// <summary>
        /// Marks the settings as edited. When offline caching is turned off, pending downloads are
        /// cancelled in the background without waiting, and with false passed where
        /// ClearOfflineCacheAsync passes true.
        /// </summary>
        private void OnEnableOfflineCacheChanged()
        {
            this.OnSettingChanged();

            // Clear any currently download files, since we just turned off the feature
            if (!this.EnableOfflineCache)
            {
                ServiceLocator.Current.GetInstance<BaseSyncService>().CancelAllDownloads(false).Forget();
            }
        }

        [AutoNotifierChanged("OnCellularDataTransferEnabledChanged")]
        public bool CellularDataTransferEnabled
        {
            get
            {
                return this.cellularDataTransferEnabled;
            }

            set
            {
                if (this.cellularDataTransferEnabled != value)
                {
                    this.cellularDataTransferEnabled = value;
                    this.OnPropertyChanged("CellularDataTransferEnabled");
                    this.OnCellularDataTransferEnabledChanged();
                }
            }
        }

        private void OnCellularDataTransferEnabledChanged()
        {
            this.OnSettingChanged();

            // The check on IsLoaded keeps the assignment made inside LoadAsync from sending an
            // analytics event; only changes made after load are reported.
            if (this.IsLoaded)
            {
                this.AppService.ReportingService.SendEvent(EventAction.GetCellularTransferChanged(this.CellularDataTransferEnabled));                
            }
        }

        public bool EnablePasscode
        {
            get
            {
                // True when the admin requires a PIN, or when the user has a lock type other than
                // Off. For example, PinLockRequired false with PinLockType null gives false, and
                // PinLockType Off also gives false.
                return this.PinLockRequired || (this.PinLockType.HasValue && this.PinLockType != Api.Client.Models.PinLockType.Off);
            }

            set
            {
                // When the admin requires a PIN, the toggle cannot be switched off: the setter
                // returns without changing state or notifying.
                if (this.PinLockRequired)
                {
                    return;
                }

                if (value != this.EnablePasscode)
                {
                    // Only switching off changes state, by setting PinLockType to Off. Switching
                    // on just raises the notification, so the getter stays false until PinLockType
                    // gets a value other than Off.
                    if(!value)
                        this.PinLockType = Api.Client.Models.PinLockType.Off;
                    this.RaisePropertyChanged("EnablePasscode");
                }
            }
        }

        [AutoNotifierChanged("OnSettingChanged")]
        public bool PinLockRequired
        {
            get
            {
                return this.pinLockRequired;
            }

            set
            {
                if (this.pinLockRequired != value)
                {
                    this.pinLockRequired = value;
                    this.OnPropertyChanged("PinLockRequired");
                    this.OnSettingChanged();
                }
            }
        }

        [AutoNotifierChanged("OnSettingChanged")]
        public PinLockType? PinLockType
        {
            get
            {
                return pinLockType;
            }

            set
            {
                // Nullable equality treats two nulls as equal, so assigning null again raises no
                // notification.
                if (this.pinLockType == value)
                    return;
                pinLockType = value;
                this.OnPropertyChanged("PinLockType");
                this.OnSettingChanged();
            }
        }
        
        [AutoNotifierChanged("OnSettingChanged")]
        public int OfflineFileCount
        {
            get
            {
                return this.offlineFileCount;
            }

            set
            {
                if (this.offlineFileCount != value)
                {
                    this.offlineFileCount = value;
                    this.OnPropertyChanged("OfflineFileCount");
                    this.OnSettingChanged();
                }
            }
        }

        [AutoNotifierChanged("OnSettingChanged")]
        public long OfflineFileSizeBytes
        {
            get
            {
                return this.offlineFileSizeBytes;
            }

            set
            {
                if (this.offlineFileSizeBytes != value)
                {
                    this.offlineFileSizeBytes = value;
                    // OfflineFileSize is formatted from this byte count, so its binding is
                    // refreshed too.
                    this.OnPropertyChanged("OfflineFileSize");
                    this.OnPropertyChanged("OfflineFileSizeBytes");
                    this.OnSettingChanged();
                }
            }
        }

        public string OfflineFileSize
        {
            get
            {
                // The byte count is rounded into a readable size string and inserted into the
                // localized settings text.
                return string.Format(ViewModelResources.Current.Page_Settings_OfflineFileSize, FileSizeHelper.GetFileSizeStringFromBytesRounded(this.OfflineFileSizeBytes));
            }
        }

        public string StorageUsed
        {
            get
            {
                var user = this.LocalUser as AccountUser;
                // Users that are not an AccountUser have no quota data, so an empty string is
                // shown; a missing percent is formatted as 0.
                if (user == null)
                {
                    return "";
                }

                return string.Format(ViewModelResources.Current.Page_Settings_StorageUsed, user.StorageQuotaPercent ?? 0, user.StorageQuotaLimitGB);
            }
        }

        public double StorageUsedPercent
        {
            get
            {
                var user = this.LocalUser as AccountUser;
                // The ?? operator binds tighter than ?:, so this reads as 0 for a null user, and
                // otherwise the percent or 0 when the percent is missing.
                return user == null ? 0 : user.StorageQuotaPercent ?? 0;
            }
        }

        public bool HasQuota
        {
            get
            {
                var user = this.LocalUser as AccountUser;
                // True only for an AccountUser that has a quota limit set.
                return user == null ? false : user.StorageQuotaLimitGB.HasValue;
            }
        }

        private void OnSettingChanged()
        {
            // During LoadAsync IsLoaded is still false, so the loading assignments leave IsDefault
            // at true.
            if (this.IsLoaded)
                this.IsDefault = false;
        }

        public AccountViewModel CurrentAccount
        {
            get
            {
                return this.currentAccount;
            }

            private set
            {
                if (this.currentAccount != value)
                {
                    this.currentAccount = value;
                    OnPropertyChanged("CurrentAccount");
                }
            }
        }

        [Interceptor]
        public virtual async Task LoadAsync()
        {
            // Loading happens only once; later calls return immediately.
            if (this.IsLoaded)
                return;

            // IsDefault is set before the properties are filled, so the view model starts out
            // marked as unchanged.
            this.IsDefault = true;
            this.IsBusy = true;

            // First, get the user
            this.LocalUser = (ILocalUser)this.AppService.CurrentUser;

            // Without a current user the method returns before IsLoaded is set, so a later call
            // tries again.
            if (this.LocalUser == null)
                return;

            this.CurrentAccount = new AccountViewModel(this.AppService);
            this.CurrentAccount.Load(this.LocalUser);

            // Offline file totals are computed before the preference toggles are copied.
            await this.CalculateOfflineFileDataAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            this.EnableOfflineCache = this.LocalUser.EffectiveEnableOfflineCache();
            this.CanCacheCredentials = this.LocalUser.EffectiveCanCacheCredentials();
            this.PinLockType = this.LocalUser.PinLockType;
            var pinLockTypeAdmin = this.LocalUser.AdminPinLockType ?? Api.Client.Models.PinLockType.Off;
            // A missing admin type counts as Off. A PIN is required only when the admin type is
            // neither the enum's zero value nor Off.
            this.PinLockRequired = pinLockTypeAdmin != default(PinLockType) && pinLockTypeAdmin != Api.Client.Models.PinLockType.Off;
            // EnablePasscode derives from the two values above, so the bound toggle is told too.
            this.RaisePropertyChanged("EnablePasscode");
            this.CellularDataTransferEnabled = this.LocalUser.CelluarDataTransferEnabled;
            this.Alias = this.LocalUser.Alias;
            this.AdminCanCacheCredentials = this.LocalUser.AdminCanCacheCredentials;

            this.IsBusy = false;
            // IsLoaded is set last so that none of the assignments above cleared IsDefault.
            IsLoaded = true;
        }

        [Interceptor]
        protected async Task CalculateOfflineFileDataAsync()
        {
            var offlineItems = await this.AppService.ItemService.GetOfflineFilesAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            // The result is materialized once, so the count and the sum below read the same list.
            List<Item> items = offlineItems.ToList();

            this.OfflineFileCount = items.Count;
            // Files without a known size count as 0 bytes. For example, sizes 100, null and 50 sum
            // to 150.
            this.OfflineFileSizeBytes = items.Sum(x => x.FileSizeBytes.GetValueOrDefault(0));
        }

        [Interceptor]
        public virtual async Task SaveSettingsAsync()
        {
            // Nothing is saved when no setting changed since the last load or save.
            if(this.IsDefault)
                return;

            // If disabled offline cache but were originally enabled via the user
            if (!this.EnableOfflineCache && this.LocalUser.EnableOfflineCache == true)
            {                
                // This runs before UpdateLocalUserProperties, while LocalUser.EnableOfflineCache
                // still holds the stored value true.
                await this.ClearOfflineCacheAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }
            

            this.UpdateLocalUserProperties();
            // The user returned by the data service replaces LocalUser, which refreshes the
            // dependent bindings, and is also published as the app's current user.
            this.LocalUser = await this.AppService.LocalUserDataService.UpdateUserAsync(this.LocalUser).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            this.AppService.CurrentUser = this.LocalUser as User;

            // After a successful save the current values become the new baseline.
            this.IsDefault = true;
        }

        public virtual void UpdateLocalUserProperties()
        {
            if (IsDefault)
                return;

            // The PIN is cleared only when the user chose Off and the admin does not require one.
            // Any other lock type is written to the user by SavePinLockAsync, not by this method.
            if (this.PinLockType == Api.Client.Models.PinLockType.Off && !this.PinLockRequired)
            {
                this.LocalUser.PinLockType = this.PinLockType;
                this.LocalUser.Pin = null;
                AppService.ReportingService.SendEvent(EventAction.GetPasscodeDisabled());
            }

            // Caching was switched off while the stored user still effectively allows it. The
            // token at the known path, if there is one, and every credential for the user are
            // deleted, and the path is forgotten.
            if (!this.CanCacheCredentials && this.LocalUser.EffectiveCanCacheCredentials())
            {
                var store = ServiceLocator.Current.GetInstance<ICredentialStorageProvider>();
                if (this.LocalUser.OAuthTokenPath != null)
                {
                    store.DeleteCredentialById(this.LocalUser.OAuthTokenPath);
                }

                store.DeleteCredentialsForUser(this.LocalUser as User);
                this.LocalUser.OAuthTokenPath = null;
            }
            else if(this.CanCacheCredentials && this.LocalUser.AdminCanCacheCredentials)
            {                
                // Caching is being switched on, with the admin allowing it and the stored flag not
                // yet true. The in-memory OAuth token is stored and the returned path is kept.
                if ((this.LocalUser.CanCacheCredentials ?? false) == false)
                {
                    if (this.LocalUser.OAuthToken != null)
                    {
                        var oauthPath = ServiceLocator.Current.GetInstance<ICredentialStorageProvider>().StoreOAuthToken(this.LocalUser.OAuthToken, this.LocalUser.OAuthTokenPath);
                        this.LocalUser.OAuthTokenPath = oauthPath;
                    }                    
                }
            }

            // The offline cache preference is written only when the admin flag is explicitly true;
            // null or false leaves the stored value as it is.
            if (this.LocalUser.AdminEnableOffilineCache == true)
                this.LocalUser.EnableOfflineCache = this.EnableOfflineCache;

            this.LocalUser.CelluarDataTransferEnabled = this.CellularDataTransferEnabled;
            // The stored flag is false whenever the admin disallows caching, even if the toggle is
            // on.
            this.LocalUser.CanCacheCredentials = this.CanCacheCredentials && this.LocalUser.AdminCanCacheCredentials;
            this.LocalUser.Alias = this.Alias;
        }

        [Interceptor]
        public bool VerifyPinLock(string testValue)
        {
            // The entered text is checked against the BCrypt hash held in Pin; the plain PIN is
            // never stored.
            return BCrypt.Net.BCrypt.Verify(testValue, this.LocalUser.Pin);
        }

        [Interceptor]
        public async Task SavePinLockAsync(string pinLock)
        {
            // The old lock type is captured before it is overwritten, to decide whether the change
            // gets reported.
            var oldPinLock = this.LocalUser.PinLockType;
            var newPinLock = this.PinLockType;
            bool raiseEvent = oldPinLock != newPinLock;

            this.LocalUser.PinLockType = this.PinLockType;
            // The PIN is stored as a BCrypt hash with work factor 8.
            this.LocalUser.Pin = BCrypt.Net.BCrypt.HashPassword(pinLock, 8);
            this.LocalUser = await this.AppService.LocalUserDataService.UpdateUserAsync(this.LocalUser).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            // An event is sent only when the lock type changed and a non-empty PIN was supplied.
            if (raiseEvent && !string.IsNullOrEmpty(pinLock))
            {
                if (this.LocalUser.AdminPinLockType != Api.Client.Models.PinLockType.Off)
                {
                    // The admin or user variant depends on whether AdminPinLockType differs from
                    // Off. The flag passed with the event says whether IncreasingRetry is the
                    // selected type.
                    AppService.ReportingService.SendEvent(EventAction.GetPasscodeEnabledAdmin(this.PinLockType == Api.Client.Models.PinLockType.IncreasingRetry));
                }
                else
                {
                    AppService.ReportingService.SendEvent(EventAction.GetPasscodeEnabledUser(this.PinLockType == Api.Client.Models.PinLockType.IncreasingRetry));
                }
            }
        }
    }
}
