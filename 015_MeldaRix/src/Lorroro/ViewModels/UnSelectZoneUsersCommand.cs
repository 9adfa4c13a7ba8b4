/*
 * Backs the "Clear All" action of ZonesViewModel by dropping every pending zone change. CanExecute
 * needs a ZonesViewModel parameter with at least one user whose IsZoneChanging is set. Execute
 * locks the view behind a busy text, clears that flag on each such user and reports completion, or
 * failure with the exception; the finally block always unlocks, clears busy state and hides the
 * progress overlay.
 */
namespace MeldaRix.Lorroro.ViewModels
{
    using MeldaRix.Lorroro.Analytics;
    using System;
    using System.Linq;
    
    public class UnSelectZoneUsersCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            ZonesViewModel zonesViewModel = parameter as ZonesViewModel;
            return (zonesViewModel != null && zonesViewModel.GetUsersWithZoneChange().Any());
        }

        public override void Execute(object parameter)
        {
            ZonesViewModel zonesViewModel = parameter as ZonesViewModel;
            if (zonesViewModel != null)
            {
                try
                {
                    zonesViewModel.IsLocked = true;
                    zonesViewModel.BusyText = "Applying selection ...";
                    zonesViewModel.IsBusy = true;

                    
                    // GetUsersWithZoneChange returns a fresh list, so clearing the flag mid-loop
                    // does not alter what is being enumerated.
                    foreach (DisplaySfadiUserWithZone user in zonesViewModel.GetUsersWithZoneChange())
                    {
                        user.IsZoneChanging = false;
                    }
                    
                    OnCompleted();
                }
                catch (Exception e)
                {
                    OnCompleted(false, e);
                }
                finally
                {
                    zonesViewModel.IsBusy = false;
                    zonesViewModel.IsLocked = false;
                    
                    zonesViewModel.BusyText = null;
                    zonesViewModel.IsProgressOverlayVisible = false;
                }
            }
        }

    }
}
