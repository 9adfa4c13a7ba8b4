using System.Windows;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.Services;
using MeldaRix.Client.ViewModels;

namespace MeldaRix.Client.Windows.WPF.Windows
{
    /// <summary>
    /// Base of the app's windows: reports its analytics page when loaded.
    /// </summary>
    public class BaseWindow : Window
    {
        public BaseWindow()
        {
            Loaded += (s, e) => ServiceLocator.Current.GetInstance<IAppService>().ReportingService?.SendView(Page);
        }

        protected virtual AnalyticsPage Page => AnalyticsPage.None;
    }
}
