/*
 * Works out why the app is in offline mode and whether to show the offline message. LoadAsync
 * first refreshes ShouldDisplayMessage from the settings provider, then decides a reason once per
 * load: no current user, no offline files, or only offline files available. The display flag lives
 * under the ShouldDisplayMessage key, defaulting to true and written back when absent. Reset
 * restores both values to their defaults before the base reset.
 */
using System;
using System.Linq;
using MeldaRix.Client.Services;
using System.Threading.Tasks;
using MeldaRix.Client.Core.Diagnostics;

namespace MeldaRix.Client.ViewModels
{
    public class OfflineModeViewModel : SFViewModelBase
    {
        public OfflineModeViewModel(MeldaRix.Client.Services.IAppService appService)
            : base(appService)
        {
            this.Settings = ServiceLocator.Current.GetInstance<ISettingsProvider>();
        }

        ISettingsProvider _settings;
        private ISettingsProvider Settings
        {
            get { return _settings; }
            set
            {
                if (_settings != value)
                {
                    _settings = value;
                    this.OnPropertyChanged("Settings");
                }
            }
        }

        OfflineModeReason _offlineModeReason = OfflineModeReason.NoUserAvailable;
        public OfflineModeReason OfflineModeReason
        {
            get { return _offlineModeReason; }
            set
            {
                if (!(_offlineModeReason.Equals(value)))
                {
                    _offlineModeReason = value;
                    this.OnPropertyChanged("OfflineModeReason");
                }
            }
        }

        bool _shouldDisplayMessage = false;
        public bool ShouldDisplayMessage
        {
            get { return _shouldDisplayMessage; }
            set
            {
                if (!(_shouldDisplayMessage == value))
                {
                    _shouldDisplayMessage = value;
                    this.OnPropertyChanged("ShouldDisplayMessage");
                }
            }
        }

        public override void Reset()
        {
            this.OfflineModeReason = OfflineModeReason.NoUserAvailable;
            this.ShouldDisplayMessage = false;

            base.Reset();
        }

        [Interceptor]
        public async Task LoadAsync()
        {
            // Runs before the IsLoaded check so the flag is re-read from settings on every call,
            // even after the reason is set.
            GetShouldDisplayMessage();

            // The reason is decided only on the first call until IsLoaded is cleared again.
            if (IsLoaded) { return; }

            if (this.AppService.CurrentUser == null)
            {
                this.OfflineModeReason = OfflineModeReason.NoUserAvailable;
                this.IsLoaded = true;
                return;
            }

            var offlineFiles = await this.AppService.MeldaRixClient.EntityQueryProvider.ItemsService.GetOfflineFilesAsync();
            // A null result is handled the same as an empty list.
            if (offlineFiles == null || !offlineFiles.Any())
            {
                this.OfflineModeReason = OfflineModeReason.NoOfflineFilesAvailable;
                this.IsLoaded = true;
                return;
            }

            this.OfflineModeReason = OfflineModeReason.OnlyOfflineFilesAvailable;
            this.IsLoaded = true;
        }

        private void GetShouldDisplayMessage()
        {
            bool value;
            // When the key is missing, the flag defaults to true and is saved immediately so later
            // reads find it.
            if (!Settings.TryGetValue("ShouldDisplayMessage", out value))
            {
                this.ShouldDisplayMessage = true;
                this.Save();
                return;
            }

            this.ShouldDisplayMessage = value;
        }

        public void Save()
        {
            // Writes the current flag and then calls the provider's Save; changing
            // ShouldDisplayMessage alone does not store it.
            this.Settings["ShouldDisplayMessage"] = this.ShouldDisplayMessage;
            this.Settings.Save();
        }
    }
}
