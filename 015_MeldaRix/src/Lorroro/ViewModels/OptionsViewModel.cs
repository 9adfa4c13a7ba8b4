/*
 * Backs the options dialog, whose properties hold editable copies of settings that live partly on
 * the UmtConfig object and partly on App. RejectChanges copies the current values in, while
 * AcceptChanges logs and writes back only the values that differ and then saves the config.
 * IsChanged is set by every setting setter and gates the save command. The save command accepts
 * the edits and closes; the close command asks what to do with unsaved changes. Proxy
 * configuration and export are exposed as commands, and finishing an export also runs the close
 * command.
 */
using GalaSoft.MvvmLight;
using Serilog.Events;
using MeldaRix.Api.Client.Logging;
using MeldaRix.Client;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Core.Analytics;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using MeldaRix.Client.Windows.Umt.Ui.Services.Logging;
using MeldaRix.Client.Windows.Umt.Ui;
using MeldaRix.Client.Windows.Umt.Ui.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MeldaRix.Lorroro.ViewModels
{
    public class OptionsViewModel : UmtViewModelBase, IRevertibleChangeTracking
    {
        #region Constructor

        /// <summary>
        /// The null check throws before any state is set. SaveCommand must exist before
        /// RejectChanges runs, since every setting setter sets IsChanged, and the IsChanged setter
        /// requeries SaveCommand.
        /// </summary>
        public OptionsViewModel([NullGuardEx.CheckNull] UmtConfig cfg, IUmtLoggingProvider logger = null)
        {
            if (cfg == null)
            {
                throw new ArgumentNullException(nameof(cfg), "[NullGuardEx] cfg is null.");
            }

            ContentItemCountLabelText = string.Empty;

            config = cfg;
            this.logger = logger ?? MeldaRix.Client.ViewModels.ServiceLocator.Current.GetInstance<IUmtLoggingProvider>();

            // This view has no navigation or content actions and an empty secondary action list.
            navActions = null;
            contentActions = null;

            secondaryContentActions = new List<ActionItem>();

            SaveCommand = new SaveOptionsChangesCommand();
            // A successful save requests closing. A failure is wrapped and reported, using the
            // command's result text or a fallback as the message and its error as the inner
            // exception.
            SaveCommand.Completed += (sender, e) =>
            {
                if (e.Success)
                {
                    RaiseCloseRequested();
                }
                else
                {
                    var exToReport = new Exception((e.Result as string) ?? "Failed to Save changes to UMT Settings.", e.Error);
                    App.ErrorHandler(exToReport);
                }
            };
            CloseCommand = new CloseOptionsViewModelCommand();

            ADLogFilePath = App.ADLogFilePath;

            ProxyConfigCommand = new LaunchProxyConfigCommand();
            ProxyExportCommand = new ExportProxyCommand();
            ProxyExportCommand.Completed += ProxyExportCommand_Completed;

            ContentView = new OptionsView { DataContext = this };

            App.OpenPathCommand.RaiseCanExecuteChanged();

            // refresh config
            RejectChanges();
        }
        #endregion

        #region Commands

        public UmtCommand SaveCommand { get; }
        public UmtCommand CloseCommand { get; }
        public UmtCommand ProxyConfigCommand { get; }
        public UmtCommand ProxyExportCommand { get; }

        /// <summary>
        /// After an export, success is logged and confirmed in a message box, and failure is
        /// reported. Either way the close command runs, which prompts first if options were edited
        /// but not saved.
        /// </summary>
        private void ProxyExportCommand_Completed(object sender, CommandCompletedEventArgs e)
        {
            if (e.Success)
            {
                logger.Report("Exported Proxy settings.", LogEventLevel.Information);
                
                System.Windows.MessageBox.Show("Proxy settings exported successfully.", "Export MeldaRix Proxy Configuration", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            else
            {
                var exToReport = new Exception((e.Result as string) ?? "Proxy Settings Export failed for unknown reason.", e.Error);
                App.ErrorHandler(exToReport);
            }

            CloseCommand.Execute(this);
        }

        #endregion

        #region Config Settings

        /// <summary>
        /// Source of AllowDisables and ContinueAfterProcessingFailure; the other three settings
        /// live on App.
        /// </summary>
        private readonly UmtConfig config;

        [MeldaRix.Client.Core.NotNull]
        private readonly IUmtLoggingProvider logger;

        public override string Name => "Options";

        public override string ContentHeaderText => "";

        public override global::MeldaRix.Client.Windows.Umt.Core.Analytics.Screen AnalyticsScreen => global::MeldaRix.Client.Windows.Umt.Core.Analytics.Screen.Options;

        private bool isChanged;
        /// <summary>
        /// Each change requeries SaveCommand, whose CanExecute depends on this flag.
        /// </summary>
        public bool IsChanged
        {
            get { return isChanged; }
            private set
            {
                isChanged = value;
                OnPropertyChanged(nameof(IsChanged));
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        // RejectChanges
        public void RejectChanges()
        {
            // Set all UI settings based on current config
            AllowDisables = config.AllowDisables;
            ContinueAfterProcessingFailure = config.ContinueAfterProcessingFailure;
            EnableProcessingDiagnosticLogging = App.EnableProcessingDiagnosticLogging;
            EnableADDiagnostics = App.EnableADDiagnostics;
            // Assigning this also sets the live logger level back to match the stored value.
            EnableDebugLevelLogging = App.EnableDebugLevelLogging;

            // Cleared last, because each assignment above sets IsChanged through its setter.
            IsChanged = false;
        }

        // AcceptChanges
        public void AcceptChanges()
        {
            // Each setting follows one pattern: only when the edited value differs from the stored
            // one is a change entry logged, passing the edited value before the stored one, and
            // the stored value overwritten.
            if (App.EnableProcessingDiagnosticLogging != EnableProcessingDiagnosticLogging)
            {
                logger.Report(new SettingValueChangeLogEntry("Enable Processing Diagnostic Logging",
                                                            EnableProcessingDiagnosticLogging.ToString(),
                                                            App.EnableProcessingDiagnosticLogging.ToString()));
                App.EnableProcessingDiagnosticLogging = EnableProcessingDiagnosticLogging;
            }
            if (App.EnableADDiagnostics != EnableADDiagnostics)
            {
                logger.Report(new SettingValueChangeLogEntry("Enable AD Diagnostics",
                                                            EnableADDiagnostics.ToString(),
                                                            App.EnableADDiagnostics.ToString()));
                App.EnableADDiagnostics = EnableADDiagnostics;
            }
            // These two settings are written to config; the other three go to App.
            if (config.AllowDisables != AllowDisables)
            {
                logger.Report(new SettingValueChangeLogEntry(
                                             @"Automatically disable users not part of domain Rules",
                                             AllowDisables.ToString(),
                                             config.AllowDisables.ToString()));
                config.AllowDisables = AllowDisables;
            }
            if (config.ContinueAfterProcessingFailure != ContinueAfterProcessingFailure)
            {
                logger.Report(new SettingValueChangeLogEntry("Continue Processing After Failure",
                                             ContinueAfterProcessingFailure.ToString(),
                                             config.ContinueAfterProcessingFailure.ToString()));
                config.ContinueAfterProcessingFailure = ContinueAfterProcessingFailure;
            }
            if (App.EnableDebugLevelLogging != EnableDebugLevelLogging)
            {
                logger.Report(new SettingValueChangeLogEntry("Enable Debug Level Logging",
                            EnableDebugLevelLogging.ToString(),
                            App.EnableDebugLevelLogging.ToString()));
                App.EnableDebugLevelLogging = EnableDebugLevelLogging;
            }

            // Save UmtConfig
            App.SaveConfig();

            // SaveConfig above runs even when no value differed. The flag is cleared only after it
            // returns, so an exception from it leaves IsChanged set.
            IsChanged = false;
        }
        #endregion

        #region UI Config Settings

        private bool allowDisables;
        public bool AllowDisables
        {
            get { return allowDisables; }
            set
            {
                allowDisables = value;
                OnPropertyChanged(nameof(AllowDisables));
                // Every setting setter marks the dialog changed, even when the new value equals
                // the old one.
                IsChanged = true;
            }
        }

        private bool continueAfterProcessingFailure;
        public bool ContinueAfterProcessingFailure
        {
            get { return continueAfterProcessingFailure; }
            set
            {
                continueAfterProcessingFailure = value;
                OnPropertyChanged(nameof(ContinueAfterProcessingFailure));
                IsChanged = true;

                // Keeps AbortAfterProcessingFailure as the inverse. Setting Abort directly changes
                // neither this value nor IsChanged.
                AbortAfterProcessingFailure = !value;
            }
        }

        private bool abortAfterProcessingFailure;
        public bool AbortAfterProcessingFailure
        {
            get { return abortAfterProcessingFailure; }
            set
            {
                abortAfterProcessingFailure = value;
                OnPropertyChanged(nameof(AbortAfterProcessingFailure));
            }
        }

        private bool enableProcessingDiagnosticLogging;
        public bool EnableProcessingDiagnosticLogging
        {
            get { return enableProcessingDiagnosticLogging; }
            set
            {
                enableProcessingDiagnosticLogging = value;
                OnPropertyChanged(nameof(EnableProcessingDiagnosticLogging));
                IsChanged = true;
            }
        }

        private bool enableDebugLevelLogging;
        public bool EnableDebugLevelLogging
        {
            get { return enableDebugLevelLogging; }
            set
            {
                // Unlike the other settings, this one takes effect at once. On every assignment,
                // the logger resolved from the service locator switches between Debug and
                // Information, before AcceptChanges stores the value.
                enableDebugLevelLogging = value;
                (ServiceLocator.Current?.GetInstance<ILogger>()).LogLevel = enableDebugLevelLogging ? LogLevel.Debug : LogLevel.Information;
                OnPropertyChanged(nameof(EnableDebugLevelLogging));
                IsChanged = true;
            }
        }

        private bool enableADDiagnostics;
        public bool EnableADDiagnostics
        {
            get { return enableADDiagnostics; }
            set
            {
                enableADDiagnostics = value;
                OnPropertyChanged(nameof(EnableADDiagnostics));
                IsChanged = true;
            }
        }
        #endregion

        #region ViewModel UI config

        public override bool IsGlobalVisible => false;
        public override bool IsNavigationVisible => false;
        public override bool IsContentVisible => true;
        public override bool IsSecondaryContentVisible => false;

        public override object NavHeaderContent => string.Empty;

        /// <summary>
        /// Get-only; the constructor sets it to empty text.
        /// </summary>
        public override string ContentItemCountLabelText { get; }

        public override int? ContentItemCount => null;

        public override string SecondaryContentItemCountLabelText => string.Empty;

        public override int? SecondaryContentItemCount => null;

        /// <summary>
        /// Copied from App once, at construction.
        /// </summary>
        public string ADLogFilePath { get; }

        /// <summary>
        /// Selecting a navigation item only unloads the content.
        /// </summary>
        protected override void LoadSelectedNavItem()
        {
            UnLoadContent();
        }
        #endregion
    }

    /// <summary>
    /// Executable only when given an OptionsViewModel with unsaved changes; otherwise Execute
    /// returns without raising Completed.
    /// </summary>
    public sealed class SaveOptionsChangesCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            var viewModel = parameter as OptionsViewModel;
            return viewModel != null && viewModel.IsChanged;
        }

        public override void Execute(object parameter)
        {
            try
            {
                var viewModel = parameter as OptionsViewModel;
                if (viewModel == null || !viewModel.IsChanged)
                {
                    return;
                }

                // Success is reported once the changes are saved; a failure reaches Completed
                // through ErrorHandler below. The view model closes or reports on Completed.
                viewModel.AcceptChanges();
                OnCompleted(null, true);
            }
            catch (Exception ex)
            {
                // Passes any exception from accepting or saving to the base error handler.
                ErrorHandler(ex);
            }
        }
    }

    public sealed class CloseOptionsViewModelCommand : UmtCommand
    {
        /// <summary>
        /// Always executable.
        /// </summary>
        public override bool CanExecute(object parameter)
        { return true; }

        public override void Execute(object parameter)
        {
            try
            {
                var viewModel = parameter as OptionsViewModel;

                if (viewModel != null)
                {
                    // Without pending changes the view closes directly; otherwise the user chooses
                    // to save, discard, or stay.
                    var shouldCloseView = false;

                    if (!viewModel.IsChanged)
                    {
                        shouldCloseView = true;
                    }
                    else
                    {
                        var result = System.Windows.MessageBox.Show("Do you want to Save your changes?",
                                     "You have unsaved changes", System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Warning);
                        switch (result)
                        {
                            // Cancel, a dismissed box or any other result keeps the view open with
                            // the edits intact.
                            default:
                            case System.Windows.MessageBoxResult.None:
                            case System.Windows.MessageBoxResult.Cancel:
                                shouldCloseView = false;
                                break;
                            case System.Windows.MessageBoxResult.Yes:
                                // Saves directly through AcceptChanges, so SaveCommand's Completed
                                // handler does not run on this path.
                                viewModel.AcceptChanges();
                                shouldCloseView = true;
                                break;
                            case System.Windows.MessageBoxResult.No:
                                // Discarding copies the stored values back, which also restores
                                // the logger level.
                                viewModel.RejectChanges();
                                shouldCloseView = true;
                                break;
                        }
                    }

                    if (shouldCloseView)
                    {
                        viewModel.RaiseCloseRequested();
                    }
                }

                // Completed is raised whether or not the view closed, and also when the parameter
                // is not an OptionsViewModel.
                OnCompleted();
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }
}
