using MeldaRix.Api.Client;
using MeldaRix.Client.Windows.Umt.Core.Analytics;
using MeldaRix.Client.Windows.Umt.Core.Models;
using MeldaRix.Client.Windows.Umt.Ui.ViewModels;
using MeldaRix.Lorroro.Properties;
using MeldaRix.Lorroro.Resources;
using MeldaRix.Lorroro.Views;
using System;
using System.Collections.Generic;
using System.Reflection;
using Model = MeldaRix.Client.Windows.Umt.Core.Models;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;

namespace MeldaRix.Lorroro
{
    public class HelpViewModel : UmtViewModelBase
    {
        #region Constructor
        public HelpViewModel()
        {
            contentActions = new List<ActionItem>()
                {
                    new ActionItem() { Command = CloseCommand, CommandParameter = this, ControlType= ActionControlType.TextButton, DisplayText = Properties.Resources.Close }
                };
            secondaryContentActions = null;
            
            // This is an empty string when the locator returns no logging provider or the provider
            // reports no folder path.
            LogFilePath = ServiceLocator.Current.GetInstance<IUmtLoggingProvider>()?.CurrentLogFolderPath ?? string.Empty;

            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            AppVersion = $"{version.Major}.{version.Minor}.{version.Build}";

            // The "yy" format puts the two-digit current year into the resource's format string,
            // so the text follows the system clock at construction time.
            CopyrightNoticeText = string.Format(AppResources.CopyrightNotice, DateTime.Now.ToString("yy"));
            ContentView = new HelpView { DataContext = this };
            PhoneNumber = new Model.SupportPhoneNumber() { Name = Properties.Resources.SupportPhoneNumber, DisplayNumber = "1-800-555-0100", ShowAlways = true };

            // Both commands are re-queried only after every value above is set, so bound buttons
            // refresh their enabled state against the finished screen.
            CloseCommand.RaiseCanExecuteChanged();
            App.OpenPathCommand.RaiseCanExecuteChanged();
        }
        #endregion Constructor

        #region Properties

        public override string Name => Properties.Resources.HelpAndInformationTitle;

        public override Screen AnalyticsScreen => Screen.Help;

        public string AppVersion { get; }

        public string LogFilePath { get; }

        public Model.SupportPhoneNumber PhoneNumber { get;  }

        public string CopyrightNoticeText { get; }

        public string TrademarkNoticeText => AppResources.TrademarkNotice;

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
