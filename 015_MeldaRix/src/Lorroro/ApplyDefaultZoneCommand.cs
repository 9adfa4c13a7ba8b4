/*
 * Sends each pending user default-zone change to the service one user at a time, keeping the zones
 * view locked and busy until the loop ends. The IsRunning flag and the view's IsLocked flag block
 * re-entry while the work runs. Each call runs on a worker task. Its result sets the user's
 * HasError flag, and each user raises a progress notification. The finally block always clears the
 * busy state and IsRunning, even when an exception ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MeldaRix.Lorroro.ViewModels;
using MeldaRix.Lorroro.Analytics;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// For each DisplaySfadiUserWithzone item in ZonesViewVM.Users with a zone change,
    /// send the new zone to MeldaRix.
    /// Parameter should be a ZonesViewVM.
    /// </summary>
    public sealed class ApplyDefaultZoneCommand : UmtCommand
    {
        private bool _isRunning;
        /// <summary>
        /// The setter raises CanExecuteChanged, so bound controls disable while a run is in
        /// progress and enable again afterwards.
        /// </summary>
        public bool IsRunning { get { return _isRunning; } private set { _isRunning = value; RaiseCanExecuteChanged(); } }

        /// <summary>
        /// Can execute: If not IsRunning, then parameter should be a ZonesViewVM with DisplaySfadiUserWithZone items.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            if (IsRunning) return false;
            ZonesViewModel vm = parameter as ZonesViewModel;
            // If no user has a pending change, the command stays disabled.
            return (null != vm && vm.GetUsersWithZoneChange().Any());
        }

        /// <summary>
        /// This is async void, so every exception must be caught inside. The catch passes it to
        /// OnCompleted(false, ex).
        /// </summary>
        public override async void Execute(object parameter)
        {
            ZonesViewModel vm = parameter as ZonesViewModel;
            if (null == vm) return;
            try
            {
                IsRunning = true;

                // Locking the view also disables commands that check IsLocked, such as the
                // unavailable-zones command.
                vm.IsLocked = true;
                vm.BusyText = "Sending user DefaultZone changes to MeldaRix ...";
                vm.IsBusy = true;
                vm.IsProgressOverlayVisible = true;

                Analytics.Analytics.ReportAnalyticsEvent(EventCategory.ZonesView, EventAction.ApplyDefaultZone);

                int processedCount = 0; // for progress tracking
                IList<DisplaySfadiUserWithZone> users = vm.GetUsersWithZoneChange();
                Configuration.LogInformationAsync(string.Format("[Zones View] Applying Zone to {0} MeldaRix Users ...", users.Count));
                foreach (DisplaySfadiUserWithZone user in users)
                {
                    UpdateUserZoneApiCall call = new UpdateUserZoneApiCall(user.User.UserID, user.NewZoneId);
                    // Each API call is awaited one at a time, so users are updated in list order
                    // and the UI thread stays free.
                    bool success = await Task.Run(() => call.Send(App._sfapi.SendApiCall));
                    user.HasError = !success;
                    if (user.HasError)
                    {
                        // Error reporting and logging also run off the UI thread. A failure is
                        // recorded for that user, and the loop continues with the next one.
                        await Task.Run(new Action(() =>
                        {
                            App.ErrorHandler(new Exception(String.Format("Error changing default Zone for user: {0}", user.DisplayText), call.Error), false);
                            Configuration.LogInformationAsync(call.GetErrorDetail());
                        }));
                    }
                    // The count is incremented before it is passed. For example, three users
                    // produce progress values 1, 2 and 3.
                    OnProgressChanged(++processedCount, user);
                }
                OnCompleted(true);
            }
            catch (Exception ex)
            {
                OnCompleted(false, ex);
            }
            finally
            {
                // This reset runs on success, failure and exception, so the view never stays
                // locked.
                vm.IsBusy = false;

                vm.IsLocked = false;
                vm.BusyText = null;
                vm.IsProgressOverlayVisible = false;

                IsRunning = false;
            }
        }

    }
}
