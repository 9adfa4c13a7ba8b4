/*
 * View model for a one-button conflicts warning. It creates its ConflictWarningView bound to
 * itself and exposes WarningText with change notification, so text assigned after construction
 * still reaches the view. Navigation, global and secondary areas are hidden.
 */
using MeldaRix.Client.Windows.Umt.Core.Analytics;
using MeldaRix.Lorroro.Views;

namespace MeldaRix.Lorroro.ViewModels
{
    /// <summary>Used for message forms that allow only one command button.</summary>
    public class ConflictWarningViewModel : UmtViewModelBase
    {
        /// <summary>
        /// Backing field for WarningText; it is null until a caller assigns it.
        /// </summary>
        string _warningText;

        #region Constructor(s)
        public ConflictWarningViewModel()
        {
            // Only one content view; just create it here
            ContentView = new ConflictWarningView { DataContext = this };
        }
        #endregion
        #region public Interface

        #region Core Methods
        #endregion

        #region Public Properties

        public string WarningText
        {
            get { return _warningText; }
            set
            {
                _warningText = value;
                // Raises the change every time the text is set, even when the value is unchanged.
                OnPropertyChanged("WarningText");
            }
        }

        public override string Name => "Conflicts Warning";
        public override Screen AnalyticsScreen => Screen.Warning;
        #endregion

        #endregion

        #region Event Handers
        /// <summary>
        /// Selecting a nav item only unloads the content.
        /// </summary>
        protected override void LoadSelectedNavItem()
        {
            UnLoadContent();
        }

        #endregion

        #region UmtViewModelBase Members
        /// <summary>
        /// Only the content area is shown, with empty header and count texts.
        /// </summary>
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
        #endregion
    }
}
