/*
 * A placeholder screen model that sets no content view or actions itself. It shows only the
 * content area, with empty header and label texts and null item counts, and selecting a navigation
 * item unloads content.
 */
using MeldaRix.Client.Windows.Umt.Core.Analytics;

namespace MeldaRix.Lorroro
{
    public class EmptyViewModel : UmtViewModelBase
    {
        public override string Name => "Empty";

        public override Screen AnalyticsScreen => Screen.Empty;

        public override bool IsGlobalVisible => false;

        public override bool IsNavigationVisible => false;

        public override bool IsContentVisible => true;

        public override bool IsSecondaryContentVisible => false;

        public override object NavHeaderContent => string.Empty;

        public override string ContentHeaderText => string.Empty;

        public override string ContentItemCountLabelText => string.Empty;

        public override int? ContentItemCount => new int?();

        public override string SecondaryContentItemCountLabelText => string.Empty;

        public override int? SecondaryContentItemCount => new int?();
        protected override void LoadSelectedNavItem() => UnLoadContent();
    }
}
