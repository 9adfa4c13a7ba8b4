/*
 * Reads and writes a user's stored defaults for send-message options. LoadDefaults copies each
 * saved Send_ setting from the current local user onto the view model, using fixed fallbacks where
 * nothing is saved, and clamps the saved expiration to the account's limit.
 * MakeDefaultForUserAsync writes the current selections back to the user and persists them through
 * the local user service. ResetDefaultForUserAsync reloads the base class defaults and then saves
 * those as the user's defaults.
 */
using MeldaRix.Client.Sync.Services;
using System.Linq;
using MeldaRix.Client.Sync.AppModel;
using System.Threading.Tasks;
using MeldaRix.Client.Core;

namespace MeldaRix.Client.ViewModels
{
    public class LocalSendMessageOptionsViewModel : SendMessageOptionsViewModel
    {   
        public LocalSendMessageOptionsViewModel(MeldaRix.Client.Services.IAppService appService)
            : base(appService)
        {
        }

        protected override void LoadDefaults()
        {
            var user = this.MobileAppService.CurrentUser as ILocalUser;
            if (user != null)
            {
                this.SendMeACopy = user.Send_SendMeACopy.GetValueOrDefault(false);
                this.NotifyMe = user.Send_NotifyMeOnDownload.GetValueOrDefault(false);
                this.RequireRecipientLogin = user.Send_RequireRecipientLogin.GetValueOrDefault(false);
                this.MaxDownloadOptions = SendMessageOptionsViewModel.DefaultMaxDownloadOptions;
                this.MaxDownloads = user.Send_MaxDownloads.GetValueOrDefault(-1);
                this.LinkToLatest = user.Send_LinkToLatest.GetValueOrDefault(true);
                this.EncryptEmail = user.Send_EncryptEmail.GetValueOrDefault(false);
                this.SendAnonymous = false;
                
                this.SelectedAccessRight = this.AccessRights.FirstOrDefault((i) => i.AccessRightType == MeldaRix.Api.Client.Models.ShareAccessRightType.View);

                // The account's maximum share expiration falls back to 366 days when unset; Item1
                // of the result supplies the selectable options and Item2 the default option.
                var all = Core.Models.ShareExpiration.GetExpirationOptions(user.Account.Preferences.ShareIDMaxExpirationDays.GetValueOrDefault(366));
                ExpirationOptions.SyncWith(all.Item1);


                var expirationDefault = all.Item2.ExpirationDays;

                int shareExpirationDays = user.Send_Expiration.GetValueOrDefault(expirationDefault);

                // When the default is not Never, a saved value longer than the default, or a saved
                // Never, is replaced by the default. For example, with a default of 30, a saved 90
                // becomes 30 and a saved 7 stays 7.
                if (expirationDefault != Core.Models.ShareExpiration.Never.ExpirationDays)
                {
                    if (shareExpirationDays > expirationDefault)
                    {
                        shareExpirationDays = expirationDefault;
                    }
                    else if (shareExpirationDays == Core.Models.ShareExpiration.Never.ExpirationDays)
                    {
                        shareExpirationDays = expirationDefault;
                    }
                }

                // Null when no option has the chosen day count.
                this.SelectedExpirationOption = this.ExpirationOptions.FirstOrDefault(x => x.ExpirationDays == shareExpirationDays);

            }


        }

        public async Task MakeDefaultForUserAsync()
        {
            var user = this.MobileAppService.CurrentUser as ILocalUser;
            if (user != null)
            {
                // Expiration is stored only when this view model or the app setting allows it, and
                // only if an option is selected.
                if (this.SaveExpirationOptions || AppConfig.SaveFileBoxExpirationOptions)
                    if (this.SelectedExpirationOption != null)
                    {
                        user.Send_Expiration = this.SelectedExpirationOption.ExpirationDays;
                    }

                user.Send_NotifyMeOnDownload = this.NotifyMe;
                user.Send_RequireRecipientLogin = this.RequireRecipientLogin;
                user.Send_SendMeACopy = this.SendMeACopy;
                user.Send_MaxDownloads = this.MaxDownloads;
                user.Send_LinkToLatest = this.LinkToLatest;
                user.Send_ViewOnly = false;
                user.Send_EncryptEmail = this.EncryptEmail;

                await ServiceLocator.Current.GetInstance<ILocalUserService>().UpdateUserAsync(user).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }
        }

        public async Task ResetDefaultForUserAsync()
        {
            // Calls the base implementation rather than the override above, so the user's saved
            // values are not reloaded before being overwritten.
            base.LoadDefaults();

            await this.MakeDefaultForUserAsync();
        }
    }
}
