/*
 * Loading-screen view model that only passes the app service to its base.
 */
using MeldaRix.Client.Services;

namespace MeldaRix.Client.ViewModels
{
    public class AppLoadingViewModel : SFViewModelBase
    {
        public AppLoadingViewModel(IAppService appService)
            : base(appService)
        {
        }
    }
}
