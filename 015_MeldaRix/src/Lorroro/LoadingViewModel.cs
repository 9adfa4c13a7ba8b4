/*
 * Shows a locked progress screen for one loading stage. The constructor stores the expected item
 * total, sets the message and progress mode for the stage, and then registers for
 * LoadingProgressMessage broadcasts. Each broadcast adds its increment to ProgressCount and
 * replaces the detail text, and every property setter raises change notification so the bound
 * LoadingView follows along.
 */
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Core.Analytics;
using MeldaRix.Client.Windows.Umt.Enums;
using MeldaRix.Client.Windows.Umt.Messages;
using MeldaRix.Client.Windows.Umt.Ui.ViewModels;
using MeldaRix.Lorroro.Resources;
using MeldaRix.Lorroro.Views;

namespace MeldaRix.Lorroro
{
    public class LoadingViewModel : UmtViewModelBase
    {
        #region Data Members

        private string messsage;
        private bool hasIndeterminateProgress;
        private string progressDetailMessage;
        private int progressTotalItems;
        private int progressCount;

        #endregion Data Members

        #region Constructors

        public LoadingViewModel(LoadingStage stage, int totalItems = 0)
        {
            contentActions = null;
            secondaryContentActions = null;

            ContentView = new LoadingView { DataContext = this };

            // This must be set before StartStage, which formats ProgressTotalItems into the rules
            // message. With the default of 0, that message reports 0.
            ProgressTotalItems = totalItems;

            StartStage(stage);

            // Registration comes last, so progress messages sent before this point are not
            // received.
            Messenger.Current.Register<LoadingProgressMessage>(this, HandleLoadingProgressMessage);
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Users-and-groups loading has no known total, so its bar is indeterminate, while rule
        /// validation uses a determinate bar against ProgressTotalItems. A stage matching neither
        /// case leaves Message and the progress mode unchanged but still locks the screen.
        /// </summary>
        private void StartStage(LoadingStage stage)
        {
            switch (stage)
            {
                case LoadingStage.UsersAndGroups:
                    Message = AppResources.Message_LoadingFromMeldaRix;
                    HasIndeterminateProgress = true;

                    break;
                case LoadingStage.Rules:
                    Message = string.Format(AppResources.Message_ValidatingRules_Format, ProgressTotalItems);
                    HasIndeterminateProgress = false;

                    break;

            }

            // Every stage locks the screen, and CloseCommand is re-queried so bound close controls
            // reflect the lock.
            IsLocked = true;
            CloseCommand.RaiseCanExecuteChanged();
        }

        private void HandleLoadingProgressMessage(LoadingProgressMessage message)
        {
            // Increments accumulate: with a total of 40, three messages of 5 each bring the count
            // to 15 of 40. The detail text shows only the latest message's text.
            ProgressCount += message.ProgressIncrement;
            ProgressDetailMessage = message.ProgressText;
        }

        #endregion Methods

        #region Properties

        public string Message
        {
            get { return messsage; }
            // This setter, like the others below, raises notification on every assignment, even
            // when the value is unchanged.
            set
            {
                messsage = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public bool HasIndeterminateProgress
        {
            get { return hasIndeterminateProgress; }
            set
            {
                hasIndeterminateProgress = value;
                OnPropertyChanged(nameof(HasIndeterminateProgress));
            }
        }
        public string ProgressDetailMessage
        {
            get { return progressDetailMessage; }
            set
            {
                progressDetailMessage = value;
                OnPropertyChanged(nameof(ProgressDetailMessage));
            }
        }
        public int ProgressTotalItems
        {
            get { return progressTotalItems; }
            set
            {
                progressTotalItems = value;
                OnPropertyChanged(nameof(ProgressTotalItems));
            }
        }
        public int ProgressCount
        {
            get { return progressCount; }
            set
            {
                progressCount = value;
                OnPropertyChanged(nameof(ProgressCount));
            }
        }

        public override string Name => Properties.Resources.Loading;

        public override Screen AnalyticsScreen => Screen.Loading;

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

        #endregion Properties

        #region Overrides
        protected override void LoadSelectedNavItem() => UnLoadContent();
        #endregion Overrides

    }
}
