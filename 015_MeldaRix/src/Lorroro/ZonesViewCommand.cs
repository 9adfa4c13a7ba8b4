/*
 * Switches the main view to the zones view. The parameter is ignored, and availability depends
 * only on app-wide state.
 */
using System;
using MeldaRix.Client.Windows.Umt.Core.Helpers;
using MeldaRix.Lorroro.ViewModels;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Changes the current view in the main window to the Zones view.
    /// </summary>
    public sealed class ZonesViewCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            // This uses the job-scheduling permission, not the rule-modification one used by the
            // users view. Zones must also be allowed, the service state must be valid, and the
            // provider must report zone management. All of these are evaluated before the
            // domain-state null test.
            return AdLinkResetModeHelper.CanScheduleJobsActions(App.LocalAdLinkResetMode) &&
                   App.AllowZonesView &&
                   App.IsMeldaRixStateValid &&
                   App._sfprovider.IsZoneManagementAvailable &&
                   false == (null == App._CurrentDomainState);
        }

        // parameter is not used.
        public override void Execute(object parameter)
        {
            try
            {
                App.RequestView(new ZonesViewModel());
                OnCompleted();
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }
}
