/*
 * Adds nothing beyond SFViewModelBase and only passes the app service to the base constructor.
 */
using MeldaRix.Client.Services;
using MeldaRix.Client.ViewModels.Services;

namespace MeldaRix.Client.ViewModels
{
    public class DefaultViewModel : SFViewModelBase
    {
        public DefaultViewModel(IAppService appService)
            : base(appService)
        {
        }

    }
}
