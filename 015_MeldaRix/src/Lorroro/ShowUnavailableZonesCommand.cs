using System;
using MeldaRix.Lorroro.ViewModels;
using MeldaRix.Lorroro.Analytics;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Attempts to show the 'Unavailable Zones' dialog.
    /// Paramter should be a ZonesViewVM.
    /// </summary>
    public sealed class ShowUnavailableZonesCommand : UmtCommand
    {
        /// <summary>
        /// Stored inverted from the constructor argument when the popup view model is built.
        /// </summary>
        private readonly bool _restrictedZonesAreAvailable;

        public ShowUnavailableZonesCommand(bool areRestrictedZonesAvailable)
        {
            _restrictedZonesAreAvailable = areRestrictedZonesAvailable;
        }

        /// <summary>
        /// Can execute: Returns true if ZonesViewVM.IsLocked is false.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            ZonesViewModel viewModel = parameter as ZonesViewModel;
            return null != viewModel && false == viewModel.IsLocked;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // Cast to the base type here, while CanExecute requires a ZonesViewModel.
                UmtViewModelBase viewModel = parameter as UmtViewModelBase;
                if (null == viewModel) return;

                Analytics.Analytics.ReportAnalyticsEvent(EventCategory.ZonesView, EventAction.ShowUnavailableZones);
                App.RequestPopupView(viewModel, new UnavailableZonesViewModel(!_restrictedZonesAreAvailable));
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
            // Outside the try, so it runs even after an error or an early return.
            OnCompleted(false); // CanExecute() can change with this command...
        }

    }
}
