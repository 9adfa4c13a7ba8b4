/*
 * Backs a content-only diagnostic console screen: the global, navigation and secondary panes are
 * hidden, and their header and count texts are empty or null. The constructor builds a single
 * Close text button that calls CloseCommand with this view model as its parameter. It then turns
 * the executing assembly's version into a three-part string and creates the view with this
 * instance as its DataContext. Choosing a navigation item only unloads the content.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Core.Analytics;
using MeldaRix.Client.Windows.Umt.Core.Resources;
using MeldaRix.Client.Windows.Umt.Ui.Commands;
using MeldaRix.Client.Windows.Umt.Ui.ViewModels;
using MeldaRix.Client.Windows.WPF.Dialogs;
using MeldaRix.Client.Windows.WPF.Resources;
using MeldaRix.Lorroro.Views;

namespace MeldaRix.Lorroro.ViewModels
{
    public sealed class DiagnosticConsoleViewModel : UmtViewModelBase
    {
        public DiagnosticConsoleViewModel()
        {
            this.contentActions = new List<ActionItem>
            {

                new ActionItem
                {
                    Command = CloseCommand,
                    CommandParameter = this,
                    ControlType = ActionControlType.TextButton,
                    DisplayText = "Close"
                }
            };

            this.secondaryContentActions = null;

            // GetExecutingAssembly returns the assembly that holds this class, so the version
            // shown is this program's own.
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            
            this.AppVersion = $"{version.Major}.{version.Minor}.{version.Build}";

            this.ContentView = new DiagnosticConsoleView
            {
                DataContext = this
            };

            // The Close button and the app-wide OpenPathCommand are told to query CanExecute again
            // once the actions and view exist, so bound buttons show the current enabled state.
            this.CloseCommand.RaiseCanExecuteChanged();
            App.OpenPathCommand.RaiseCanExecuteChanged();
        }

        public override string Name => "Diagnostic Console";

        public override Screen AnalyticsScreen => Screen.DiagnosticConsole;

        public string AppVersion { get; }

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

        /// <summary>
        /// Navigation is hidden on this screen, so a navigation change only unloads the content.
        /// </summary>
        protected override void LoadSelectedNavItem()
        {
            this.UnLoadContent();
        }
    }
}
