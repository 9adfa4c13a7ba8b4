/*
 * Starts the external proxy configuration tool after logging an information entry and reporting an
 * analytics event.
 */
using System;
using System.Diagnostics;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Core.Analytics;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using Serilog.Events;

namespace MeldaRix.Client.Windows.Umt.Ui.Commands
{
    public sealed class LaunchProxyConfigCommand : UmtCommand
    {
        /// <summary>
        /// A public, settable field, so callers can change which executable is started.
        /// </summary>
        public string ProxyConfigToolName = "MeldaRixProxyConfig.exe";

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            try
            {
                ServiceLocator.Current.GetInstance<IUmtLoggingProvider>().Report("Launching Proxy Config Tool",LogEventLevel.Information);
                Analytics.ReportAnalyticsEvent(EventCategory.Misc, EventAction.Misc_LaunchProxyConfigTool);
                // If the start throws, OnCompleted is skipped and the exception goes to
                // ErrorHandler with no directive. ErrorHandler takes its default branch in that
                // case.
                Process.Start(ProxyConfigToolName);
                OnCompleted(success: true);
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }
}
