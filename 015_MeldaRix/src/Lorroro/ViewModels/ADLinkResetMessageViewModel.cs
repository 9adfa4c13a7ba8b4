/*
 * View model for a one-button modal shown when AD link reset mode is entered or left on this
 * machine, or found enabled globally. The constructor picks a title and two message lines from the
 * context, fills the global message with the machine that made the change, and creates the
 * ADLinkResetModal bound to itself. The visibility overrides show only the content area. Closing
 * runs the base behavior and, for the global context, shuts the application down.
 */
using System.Windows;
using System.Windows.Controls;

using MeldaRix.Client.Windows.Umt.Core.Analytics;
using Resources = MeldaRix.Lorroro.Properties.Resources;
using MeldaRix.Lorroro.Views;

namespace MeldaRix.Lorroro.ViewModels
{
    /// <summary>Used for message forms that allow only one command button.</summary>
    public class ADLinkResetMessageViewModel : UmtViewModelBase
    {
        #region Constructor(s)
        /// <summary>
        /// globalStatus is read only for GlobalEnter and may be null.
        /// </summary>
        public ADLinkResetMessageViewModel(ADLinkResetModalContext context, GlobalLinkResetModeStatus globalStatus = null)
        {
            ModalContext = context;

            // For any context not listed below, the three texts stay null.
            switch (context)
            {
                case ADLinkResetModalContext.LocalEnter:
                    {
                        DialogTitleText = Properties.Resources.EnterADLinkResetDialogTitleText;
                        DialogMessageLine1 = Properties.Resources.EnterADLinkResetDialogMessageLine1;
                        DialogMessageLine2 = Properties.Resources.EnterADLinkResetDialogMessageLine2;
                        break;
                    }

                case ADLinkResetModalContext.LocalExit:
                    {
                        DialogTitleText = Properties.Resources.ExitADLinkResetDialogTitleText;
                        DialogMessageLine1 = Properties.Resources.ExitADLinkResetDialogMessageLine1;
                        DialogMessageLine2 = Properties.Resources.ExitADLinkResetDialogMessageLine2;
                        break;
                    }

                case ADLinkResetModalContext.GlobalEnter:
                    {
                        DialogTitleText = Properties.Resources.Title_GlobalAdLinkResetEnabled;
                        // Uses "Unknown" when globalStatus or its machine name is null, so the
                        // message is always formatted with some value.
                        DialogMessageLine1 = string.Format(Properties.Resources.Message_GlobalAdLinkResetEnabled_Line1, globalStatus?.UpdatedFromMachineName ?? "Unknown");
                        DialogMessageLine2 = Properties.Resources.Message_GlobalAdLinkResetEnabled_Line2;
                        break;
                    }
            }

            // The page binds to this instance; its texts cannot change after this point because
            // their properties have no setter.
            ContentView = new ADLinkResetModal { DataContext = this };
        }
        #endregion
        #region public Interface

        /// <summary>
        /// Kept so OnCloseRequested can tell the global case apart after construction.
        /// </summary>
        public ADLinkResetModalContext ModalContext { get; }
        public string DialogTitleText { get; }
        public string DialogMessageLine1 { get; }
        public string DialogMessageLine2 { get; }

        public override string Name => "AD Link Reset Mode Message";
        public override Screen AnalyticsScreen => Screen.Warning;

        #endregion

        #region Core Methods
        #endregion

        #region Event Handers
        /// <summary>
        /// A nav item selection only unloads the content; this modal has no navigation of its own.
        /// </summary>
        protected override void LoadSelectedNavItem()
        {
            UnLoadContent();
        }
        protected override void OnCloseRequested()
        {
            // The base close behavior runs first, before any shutdown.
            base.OnCloseRequested();

            // when the modal is shown on startup, we want to exit UMT when the user dismisses it
            if (ModalContext == ADLinkResetModalContext.GlobalEnter)
            {
                Application.Current.Shutdown();
            }
        }

        #endregion

        #region UmtViewModelBase Members
        /// <summary>
        /// Only the content area is visible, and the headers and counts are empty or null, so the
        /// modal appears without navigation chrome.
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
