/*
 * Edits one search setting as a revertible change to UmtConfig.PerformContainsSearch: whether a
 * group search matches text anywhere (contains) or only at the start. ContainsText and
 * StartsWithText form an exclusive pair, and edits set IsChanged. Through
 * IRevertibleChangeTracking, RejectChanges reloads the value from the config. AcceptChanges writes
 * it back, reports an analytics event when the value flips, and saves the app config. The save and
 * close commands take the view model as their parameter. Closing with unsaved changes asks whether
 * to save, discard or cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Core.Analytics;
using MeldaRix.Client.Windows.Umt.Core.Resources;
using MeldaRix.Client.Windows.Umt.Core.Services;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using MeldaRix.Client.Windows.Umt.Ui.Commands;
using MeldaRix.Client.Windows.WPF;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.ViewModels;
using MeldaRix.Lorroro.Views;
using NullGuardEx;
using MeldaRix.Client.Core;

namespace MeldaRix.Lorroro.ViewModels
{
    public class SearchOptionsViewModel : UmtViewModelBase, IRevertibleChangeTracking
    {
        #region Data Members

        /// <summary>
        /// Holds the PerformContainsSearch value this screen edits; the constructor requires it.
        /// </summary>
        [NotNull]
        private readonly UmtConfig config;
        [NotNull]
        private readonly IUmtLoggingProvider logger;

        private bool isChanged;
        private bool containsText;
        private bool startsWithText;

        #endregion

        #region Constructor

        public override string Name => "Search Options";

        public override string ContentHeaderText => string.Empty;

        public override Screen AnalyticsScreen => Screen.SearchOptions;

        public SearchOptionsViewModel([CheckNull] UmtConfig cfg, IUmtLoggingProvider logger = null)
        {
            if (cfg == null)
            {
                throw new ArgumentNullException(nameof(cfg));
            }

            this.config = cfg;
            // When no logger is passed in, one is taken from the service locator, and
            // Constraint.NotNull checks the result.
            this.logger = logger ?? ServiceLocator.Current.GetInstance<IUmtLoggingProvider>();
            Constraint.NotNull(() => this.logger);

            // Set the secondary action buttons.
            this.navActions = null;
            this.contentActions = null;
            this.secondaryContentActions = new List<ActionItem>();

            // Initialize the commands
            this.SaveCommand = new SaveSearchOptionsChangesCommand();
            // On success the save is logged and a close is requested. On failure, e.Result is used
            // as the message if it is a string, otherwise a default text is used, and e.Error is
            // the inner exception.
            this.SaveCommand.Completed += (sender, e) =>
            {
                if (e.Success)
                {
                    this.logger.Report("Done saving UMT Search Settings.", Serilog.Events.LogEventLevel.Information);
                    this.RaiseCloseRequested();
                }
                else
                {
                    App.ErrorHandler(new Exception(e.Result as String ?? "Failed to Save search option changes.", e.Error));
                }
            };
            this.CloseCommand = new CloseSearchOptionsViewModelCommand();

            this.ContentView = new SearchOptionsView
            {
                DataContext = this
            };

            App.OpenPathCommand.RaiseCanExecuteChanged();

            // Loads the config value into the properties, then clears IsChanged, which the
            // ContainsText setter would otherwise leave true.
            RejectChanges();
        }

        #endregion

        #region Public Properties & Methods

        public bool IsChanged
        {
            get
            {
                return isChanged;
            }
            // Every assignment, even of the same value, raises PropertyChanged and makes
            // SaveCommand check CanExecute again. SaveCommand must therefore exist first, which is
            // why the constructor creates it before calling RejectChanges.
            private set
            {
                isChanged = value;
                OnPropertyChanged("IsChanged");
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public void RejectChanges()
        {
            // Setting ContainsText also sets StartsWithText to the opposite value and marks
            // IsChanged, so the flag is cleared on the next line.
            ContainsText = config.PerformContainsSearch;

            IsChanged = false;
        }

        public void AcceptChanges()
        {
            this.logger.Report("Saving changes to UMT Search Settings:  ", Serilog.Events.LogEventLevel.Information);
            this.logger.Report(string.Format("  - Search For All Groups That Contain Specified Text = {0}", ContainsText), Serilog.Events.LogEventLevel.Information);

            // Report setting if changed
            if (config.PerformContainsSearch && !ContainsText)
            {
                Analytics.ReportAnalyticsEvent(EventCategory.Search, EventAction.Search_OptionChange, "StartsWith");
            }
            else if (!config.PerformContainsSearch && ContainsText)
            {
                Analytics.ReportAnalyticsEvent(EventCategory.Search, EventAction.Search_OptionChange, "Contains");
            }

            // The config is written only after the comparison above, which needs the old value.
            config.PerformContainsSearch = ContainsText;

            App.SaveConfig();

            // IsChanged is cleared only after SaveConfig returns, so an exception while saving
            // leaves the edit marked as changed.
            IsChanged = false;
        }

        public UmtCommand SaveCommand { get; private set; }

        public UmtCommand CloseCommand { get; private set; }

        public bool ContainsText
        {
            get
            {
                return containsText;
            }
            // Any assignment, even of the same value, marks the options as changed and sets
            // StartsWithText to the inverse.
            set
            {
                containsText = value;
                OnPropertyChanged("ContainsText");
                IsChanged = true;
                StartsWithText = !value;
            }
        }

        public bool StartsWithText
        {
            get
            {
                return startsWithText;
            }
            // Setting this directly changes neither ContainsText nor IsChanged; only ContainsText
            // drives the pair.
            set
            {
                startsWithText = value;
                OnPropertyChanged("StartsWithText");
            }
        }

        #endregion

        public override bool IsGlobalVisible => false;
        public override bool IsNavigationVisible => false;
        public override bool IsContentVisible => true;
        public override bool IsSecondaryContentVisible => false;
        public override object NavHeaderContent => string.Empty;
        public override string ContentItemCountLabelText => string.Empty;
        public override int? ContentItemCount => null;
        public override string SecondaryContentItemCountLabelText => string.Empty;
        public override int? SecondaryContentItemCount => null;

        protected override void LoadSelectedNavItem()
        {
            UnLoadContent();
        }
    }

    /// <summary>
    /// Enabled only when the parameter is a SearchOptionsViewModel with pending changes. Execute
    /// checks this again, accepts the changes and requests a close, and sends any exception to
    /// ErrorHandler.
    /// </summary>
    public sealed class SaveSearchOptionsChangesCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            var svm = parameter as SearchOptionsViewModel;
            return svm != null && svm.IsChanged;
        }

        public override void Execute(object parameter)
        {
            try
            {
                var svm = parameter as SearchOptionsViewModel;
                if (svm == null || !svm.IsChanged)
                {
                    return;
                }

                svm.AcceptChanges();
                svm.RaiseCloseRequested();
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }

    public sealed class CloseSearchOptionsViewModelCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            return true;
        }

        public override void Execute(object parameter)
        {
            try
            {

                // Decides whether to close. It closes at once when nothing changed, after saving
                // on Yes, and after reverting on No. Any other result, such as Cancel, keeps the
                // screen open.
                bool process = false;

                var svm = parameter as SearchOptionsViewModel;
                if (svm != null)
                {
                    if (!svm.IsChanged)
                    {
                        process = true;
                    }
                    else
                    {
                     
                        // Prompt user to save changes 
                            switch (System.Windows.MessageBox.Show("Do you want to Save your changes?", "You have unsaved changes", System.Windows.MessageBoxButton.YesNoCancel, System.Windows.MessageBoxImage.Exclamation))
                            {
                                case System.Windows.MessageBoxResult.Yes:
                                    {
                                        svm.AcceptChanges();
                                        process = true;
                                        break;
                                    }

                                case System.Windows.MessageBoxResult.No:
                                    {
                                        svm.RejectChanges();
                                        process = true;
                                        break;
                                    }

                                default:
                                    {
                                        process = false;
                                        break;
                                    }
                            }

                    }
                }

                // If the parameter is not a SearchOptionsViewModel, process stays false, so svm is
                // never used here while null.
                if (process)
                {
                    svm.RaiseCloseRequested();
                }

                // OnCompleted runs whether or not the screen closed, including after Cancel.
                OnCompleted();
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
        }
    }

    
}
