/*
 * Shows a content-only warning screen. The WarningView reads the message from WarningText through
 * its DataContext. The global, navigation and secondary panes are hidden, header and count texts
 * are empty or null, and choosing a navigation item only unloads the content.
 */
using MeldaRix.Client.Windows.Umt.Core.Analytics;
using MeldaRix.Client.Windows.Umt.Ui.Commands;
using MeldaRix.Lorroro.Views;

namespace MeldaRix.Lorroro.ViewModels
{
    public class WarningViewModel : UmtViewModelBase
    {
        private string warningText;

        public WarningViewModel()
        {
            this.ContentView = new WarningView
            {
                DataContext = this
            };
        }

        public string WarningText
        {
            get { return this.warningText; }
            set
            {
                // PropertyChanged is raised on every assignment, even when the text is the same,
                // so the bound view always refreshes.
                warningText = value;
                this.OnPropertyChanged(nameof(this.WarningText));
            }
        }

        public override string Name => "Warning";

        public override Screen AnalyticsScreen => Screen.Warning;

        protected override void LoadSelectedNavItem()
        {
            this.UnLoadContent();
        }

        public override bool IsGlobalVisible => false;

        public override bool IsNavigationVisible => false;

        public override bool IsContentVisible => true;

        public override bool IsSecondaryContentVisible => false;

        public override object NavHeaderContent => string.Empty;

        public override string ContentHeaderText => string.Empty;

        public override string ContentItemCountLabelText => string.Empty;

        public override int? ContentItemCount => null;

        public override string SecondaryContentItemCountLabelText => string.Empty;

        public override int? SecondaryContentItemCount => null;
    }
}
