/*
 * Builds a content-only page from DisplayItemCache. It lists storage zones that are unavailable
 * and, when asked, available zones flagged as restricted. Both lists are sorted by display text,
 * ignoring case in the current culture, and are filled once in the constructor. The close
 * command's completion asks for the page to be closed.
 */
using MeldaRix.Lorroro.Analytics;
using System;


using System.Collections.ObjectModel;

using System.Linq;

namespace MeldaRix.Lorroro
{
    public class UnavailableZonesViewModel : UmtViewModelBase
    {
        bool _showRestrictedZones;

        public override string Name
        {
            get { return "Unavailable Zones"; }
        }

        public override Screen AnalyticsScreen
        {
            get { return Screen.NavUnavailableZones; }
        }

        public UnavailableZonesViewModel(bool showRestrictedZones)
        {
            Configuration.LogInformationAsync(string.Format("Display View: {0}", Name));

            CloseCommand = new CancelCommand();
            // Every execution of CancelCommand raises Completed, even one that fails, so each
            // leads to RaiseCloseRequested.
            CloseCommand.Completed += (sender, args) => RaiseCloseRequested();

            ContentView = new UnavailableZonesView() { DataContext = this };

            // This is set before the lists are built, because the restricted list below reads the
            // backing field.
            ShowRestrictedZones = showRestrictedZones;
            // Reading UnAvailableZones rebuilds the cache first if it has not been built yet.
            UnavailableZones = new ObservableCollection<DisplayZone>(DisplayItemCache.UnAvailableZones.OrderBy(z => z.DisplayText, StringComparer.CurrentCultureIgnoreCase));
            // Restricted zones come from the available set, not the unavailable one; when they are
            // not shown, the list is empty rather than null.
            if (_showRestrictedZones)
                RestrictedZones = new ObservableCollection<DisplayZone>(DisplayItemCache.AvailableZones.Where(z => z.IsRestricted).OrderBy(z => z.DisplayText, StringComparer.CurrentCultureIgnoreCase));
            else
                RestrictedZones = new ObservableCollection<DisplayZone>();
        }

        public UmtCommand CloseCommand { get; private set; }

        public ObservableCollection<DisplayZone> UnavailableZones { get; private set; }

        public ObservableCollection<DisplayZone> RestrictedZones { get; private set; }

        public bool ShowRestrictedZones
        {
            get { return _showRestrictedZones; }
            set
            {
                // Changing the flag later raises PropertyChanged but leaves RestrictedZones as it
                // was built in the constructor.
                _showRestrictedZones = value;
                OnPropertyChanged("ShowRestrictedZones");
            }
        }

        // Visibility
        public override bool IsGlobalVisible
        {
            get { return false; }
        }
        public override bool IsNavigationVisible
        {
            get { return false; }
        }
        public override bool IsContentVisible
        {
            get { return true; }
        }
        public override bool IsSecondaryContentVisible
        {
            get { return false; }
        }

        // Text
        public override string NavHeaderText
        {
            get { return string.Empty; }
        }
        public override string ContentHeaderText
        {
            get { return string.Empty; }
        }

        public override string ContentItemCountLabelText
        {
            get { return string.Empty; }
        }
        public override int? ContentItemCount
        {
            get { return null; }
        }

        public override string SecondaryContentItemCountLabelText
        {
            get { return string.Empty; }
        }
        public override int? SecondaryContentItemCount
        {
            get { return null; }
        }

        /// <summary>
        /// Selecting a navigation item only unloads this page's content.
        /// </summary>
        protected override void LoadSelectedNavItem()
        {
            UnLoadContent();
        }
    }
}
