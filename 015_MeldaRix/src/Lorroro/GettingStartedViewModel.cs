/*
 * Backs the getting-started screen. The constructor binds a GettingStartedView to this instance,
 * and the properties supply fixed prompt texts for choosing OUs or groups, along with the MeldaRix
 * and Active Directory connection details read live from App. Only the content area is shown, with
 * empty headers and null item counts.
 */
using MeldaRix.Client.Windows.Umt.Core.Analytics;
using MeldaRix.Client.Windows.Umt.Ui.ViewModels;
using MeldaRix.Lorroro.Views;
using System;

namespace MeldaRix.Lorroro
{
    public class GettingStartedViewModel : UmtViewModelBase
    {
        #region Constructor

        public GettingStartedViewModel()
        {
            // Content actions are cleared here, while navigation actions are left untouched by
            // this constructor.
            contentActions = null;
            secondaryContentActions = null;
            ContentView = new GettingStartedView { DataContext = this };

            // Once the view is in place, bound controls re-query whether CloseCommand can run.
            CloseCommand.RaiseCanExecuteChanged();
        }
        #endregion Constructor

        #region Properties

        public override string Name => "Getting Started";

        public override Screen AnalyticsScreen => Screen.GettingStarted;

        public string GetStartedHeaderText => "Get Started";

        public string UsersGetStartedText => "Select OUs to sync Employee accounts with MeldaRix";

        public string ConjunctionText => "or";

        public string GroupsGetStartedText => "Select groups to sync MeldaRix distribution groups";

        public string MeldaRixSubdomain => App.MeldaRixSubdomain;

        public string MeldaRixUser => App.UserName;

        public string ActiveDirectoryDomain => App.CurrentDomainState.Domain.DisplayName;

        /// <summary>
        /// This follows the same rule as the dashboard: since &amp;&amp; binds before ||, the
        /// stored user name is returned when it is non-empty, or when pass-through is off and the
        /// domain name is empty. In every other case the process user name plus the pass-through
        /// marker is returned.
        /// </summary>
        public string ActiveDirectoryUser
        {
            get
            {
                return (
                    !string.IsNullOrEmpty(App.CurrentDomainState.CredentialProvider.UserName)
                    || !App.CurrentDomainState.CredentialProvider.UsePassThrough
                    && string.IsNullOrEmpty(ActiveDirectoryDomain)
                )
                    ? App.CurrentDomainState.CredentialProvider.UserName
                    : Environment.UserName + "<passthrough> ";
            }
        }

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
        #endregion Properties


    }
}
