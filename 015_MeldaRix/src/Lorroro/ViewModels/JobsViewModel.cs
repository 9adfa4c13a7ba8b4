/*
 * Backs a dialog for saving a scheduled job: it lists job files found in the configured jobs
 * directory as navigation items, and its bound properties read and write one JobSaveSettings
 * object holding the name, create-or-update mode, trigger frequency and start time. Nearly every
 * property dereferences JobSettings, so the constructor builds it before setting mode, frequency
 * and start time. Each edit re-evaluates CanSetStartOn and asks the close, clear and save commands
 * to requery. When SaveCommand completes, the handler may open Windows Task Scheduler for manual
 * jobs, reports failures, and closes the view. JobSaveSettings also checks its own validity and
 * builds the change-log entry.
 */
using GalaSoft.MvvmLight;
using MeldaRix.Client;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Core.Analytics;
using MeldaRix.Client.Windows.Umt.Core.Rules;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using MeldaRix.Client.Windows.Umt.Ui;
using MeldaRix.Client.Windows.Umt.Ui.Commands;
using MeldaRix.Client.Windows.Umt.Ui.DisplayItems;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MeldaRix.Lorroro.ViewModels
{
    public class JobsViewModel : UmtViewModelBase
    {
        /// <summary>
        /// Holds either the injected provider or the one resolved from the service locator; the
        /// constructor assigns it once.
        /// </summary>
        [MeldaRix.Client.Core.NotNull]
        protected readonly IUmtLoggingProvider logger;

        #region Constructor
        /// <summary>
        /// Steps run in a fixed order: the commands exist before UpdateCommandAvailability
        /// requeries them, and JobSettings exists before IsCreate, Frequency and StartTime touch
        /// it. Any exception from these steps is replaced by one carrying only a fixed message.
        /// </summary>
        public JobsViewModel(IEnumerable<IRule> rules, IUmtLoggingProvider logger = null)
        {
            this.logger = logger ?? ServiceLocator.Current.GetInstance<IUmtLoggingProvider>();
            try
            {
                ClearSelectionCommand = new ClearNavSelectionCommand();
                SaveCommand = new SaveJobCommand();
                SaveCommand.Completed += SaveCommand_Completed;

                ContentView = new JobsView { DataContext = this };

                // Starts the asynchronous file scan, which may return before the scan completes,
                // so the job list can fill in after the constructor finishes.
                LoadJobs(Configuration.JobsPath);
                JobSettings = new JobSaveSettings
                {
                    Rules = rules
                };
                OnPropertyChanged(nameof(JobSettings));
                IsCreate = true;
                // Frequency runs first so that the trigger exists. With the trigger present but
                // Start unset, StartTime then stores the full current date and time and sets
                // ScheduleDays to that day's weekday.
                Frequency = TriggerMode.Weekly;
                // StartDate has no setter, so its change is raised by hand.
                OnPropertyChanged(nameof(StartDate));
                StartTime = DateTime.Now;
                UpdateCommandAvailability();
            }
            catch (Exception)
            {
                throw new Exception("Error initializing Scheduled Jobs ViewModel");
            }
        }
        #endregion

        public JobSaveSettings JobSettings { get; private set; }

        /// <summary>
        /// CanSetStartOn is true only for a set frequency other than Manual: Weekly or Daily gives
        /// true, while Manual or null gives false.
        /// </summary>
        private void UpdateCommandAvailability()
        {
            CanSetStartOn = Frequency.HasValue && Frequency.Value != TriggerMode.Manual;
            // These requeries let bound buttons pick up the new state of name, frequency and
            // start.
            CloseCommand.RaiseCanExecuteChanged();
            ClearSelectionCommand.RaiseCanExecuteChanged();
            SaveCommand.RaiseCanExecuteChanged();
        }

        private async void LoadJobs(string parentPath)
        {
            // Clears the current list and disables updating before the directory check, so a
            // missing directory leaves an empty list with CanUpdate false.
            ClearContentItems();
            CanUpdate = false;

            if (!Directory.Exists(parentPath))
            {
                return;
            }

            // Enumeration runs on a pool thread. Each file becomes an item named by its file name
            // without extension, so a path ending in Nightly.xml shows as Nightly. The
            // continuation resumes on the caller's synchronization context, if there is one, where
            // the items are added.
            var loadedConfigs = await Task.Run(() =>
            {
                return Directory
                    .EnumerateFiles(parentPath)
                    .Select(f => new JobFileItem(Path.GetFileNameWithoutExtension(f), f))
                    .ToArray();
            });

            AddNavItems(loadedConfigs);

            // Updating is offered only when at least one job file was found.
            CanUpdate = loadedConfigs.Any();
        }

        public UmtCommand ClearSelectionCommand { get; private set; }

        /// <summary>
        /// A null selection clears the job name, a JobFileItem copies its display text into the
        /// name, and any other item type leaves the name as it was.
        /// </summary>
        protected override void LoadSelectedNavItem()
        {
            if (SelectedNavItem == null)
            {
                JobFileName = null;
            }

            var selectedItem = SelectedNavItem as JobFileItem;
            if (selectedItem != null)
            {
                JobFileName = selectedItem.DisplayText;
            }

            UpdateCommandAvailability();
        }

        /// <summary>
        /// Setting false does nothing to the mode; switching to update goes through IsUpdate
        /// instead. The notification is raised either way.
        /// </summary>
        public bool IsCreate
        {
            get
            {
                return JobSettings.Mode == JobSaveMode.Create;
            }
            set
            {
                if (value)
                {
                    JobSettings.Mode = JobSaveMode.Create;
                }

                OnPropertyChanged(nameof(IsCreate));
            }
        }

        private bool canUpdate;
        public bool CanUpdate
        {
            get { return canUpdate; }
            set
            {
                canUpdate = value;
                OnPropertyChanged(nameof(CanUpdate));
            }
        }

        public bool IsUpdate
        {
            get { return JobSettings.Mode == JobSaveMode.Update; }
            set
            {
                // Setting false puts the mode back to Create.
                JobSettings.Mode = value ? JobSaveMode.Update : JobSaveMode.Create;
                OnPropertyChanged(nameof(IsUpdate));
            }
        }

        public string JobFileName
        {
            // Reads as empty text while JobSettings is null. In that case the setter creates a
            // JobSettings holding only the name.
            get { return JobSettings == null ? string.Empty : JobSettings.Name; }
            set
            {
                if (JobSettings == null)
                {
                    JobSettings = new JobSaveSettings { Name = value };
                }
                else
                {
                    JobSettings.Name = value;
                }

                OnPropertyChanged(nameof(JobFileName));
                UpdateCommandAvailability();
            }
        }

        public TriggerMode? Frequency
        {
            // Null when no trigger exists yet.
            get { return JobSettings.Trigger?.Mode; }
            set
            {
                // The first assignment creates the trigger, which StartTime and the save handler
                // later depend on.
                if (JobSettings.Trigger == null)
                {
                    JobSettings.Trigger = new TriggerDefinition
                    {
                        Mode = value
                    };
                }
                else
                {
                    JobSettings.Trigger.Mode = value;
                }

                // A null value, or a mode outside these five, leaves the previous tooltip in
                // place.
                if (value.HasValue)
                {
                    switch (value.Value)
                    {
                        case TriggerMode.Weekly:
                            FrequencyToolTip = WeeklyJobTip;
                            break;
                        case TriggerMode.Daily:
                            FrequencyToolTip = DailyJobTip;
                            break;
                        case TriggerMode.Once:
                            FrequencyToolTip = OnceJobTip;
                            break;
                        case TriggerMode.Continuous:
                            FrequencyToolTip = ContinuousJobTip;
                            break;
                        case TriggerMode.Manual:
                            FrequencyToolTip = ManualJobTip;
                            break;
                    }
                }

                OnPropertyChanged(nameof(Frequency));
                UpdateCommandAvailability();
            }
        }

        /// <summary>
        /// Tooltip texts assigned by the Frequency setter, one for each trigger mode.
        /// </summary>
        public const string WeeklyJobTip = "Job will run weekly, on day & time indicated by 'Start On'.";
        public const string DailyJobTip = "Job will run Daily, on day & time indicated by 'Start On'.";
        public const string OnceJobTip = "Job will run Only Once, on day & time indicated by 'Start On'.";
        public const string ContinuousJobTip = "Job will run every day, starting at time indicated by 'Start On', and will repeat every hour after that.";
        public const string ManualJobTip = "You will need to configure the schedule manually in Windows Task Scheduler.";

        private string frequencyToolTip;
        public string FrequencyToolTip
        {
            get { return frequencyToolTip; }
            private set
            {
                frequencyToolTip = value;
                OnPropertyChanged(nameof(FrequencyToolTip));
            }
        }

        /// <summary>
        /// Read-only view of the same trigger start that StartTime reads.
        /// </summary>
        public DateTime? StartDate => JobSettings.Trigger?.Start;

        public DateTime? StartTime
        {
            get { return JobSettings.Trigger?.Start; }
            set
            {
                // A null value changes nothing, though the notifications below still fire.
                if (value.HasValue)
                {
                    if (JobSettings.Trigger == null)
                    {
                        JobSettings.Trigger = new TriggerDefinition { Start = value };
                    }
                    else if (!JobSettings.Trigger.Start.HasValue)
                    {
                        JobSettings.Trigger.Start = value;
                    }
                    else
                    {
                        // Keeps the stored date and takes only the time of day from the value. For
                        // example, a start on some day at 09:00 set to a value carrying 14:30
                        // becomes that same day at 14:30.
                        JobSettings.Trigger.Start = JobSettings.Trigger.Start.Value.Date + value.Value.TimeOfDay;
                    }

                    // A weekly job runs on the weekday of the start date.
                    JobSettings.Trigger.ScheduleDays = new[] { JobSettings.Trigger.Start.Value.ToSchedulerDay() };
                }

                OnPropertyChanged(nameof(StartTime));
                UpdateCommandAvailability();
            }
        }

        private bool canSetStartOn;
        public bool CanSetStartOn
        {
            get { return canSetStartOn; }
            set
            {
                canSetStartOn = value;
                OnPropertyChanged(nameof(CanSetStartOn));
            }
        }

        public UmtCommand SaveCommand { get; private set; }
        /// <summary>
        /// Relies on JobSettings.Trigger being non-null, which the constructor's Frequency
        /// assignment ensures. The question is asked only after a successful save of a Manual job,
        /// because the condition stops at its first false test.
        /// </summary>
        private void SaveCommand_Completed(object sender, CommandCompletedEventArgs e)
        {
            if (e.Success)
            {
                if (JobSettings.Trigger.Mode.HasValue &&
                    JobSettings.Trigger.Mode.Value == TriggerMode.Manual &&
                    MessageBox.Show("Would you like to launch Windows Task Scheduler & edit settings now?", "Launch Task Scheduler", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Opens the scheduler UI through the current thread's dispatcher.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(TaskSchedulerHelpers.ShowTaskSchedulerUI);
                }
            }
            else
            {
                // Uses the command's result as the message when it is a string, or a fallback
                // otherwise, and keeps the command's error as the inner exception.
                var exToReport = new Exception((e.Result as string) ?? "Scheduling Failed for unknown reason.", e.Error);
                App.ErrorHandler(exToReport);
            }
            // The view closes whether the save succeeded or failed.
            CloseCommand.Execute(this);
        }

        public override string Name
        {
            get
            {
                return "Save Job";
            }
        }

        public override global::MeldaRix.Client.Windows.Umt.Core.Analytics.Screen AnalyticsScreen
        {
            get
            {
                return global::MeldaRix.Client.Windows.Umt.Core.Analytics.Screen.Jobs;
            }
        }

        /// <summary>
        /// Only the content pane is shown: the global, navigation and secondary panes are hidden,
        /// and the item-count labels are empty.
        /// </summary>
        public override bool IsGlobalVisible
        {
            get { return false; }
        }

        public override bool IsNavigationVisible
        {
            get { return false; }
        }

        public override bool IsContentVisible
        {
            get { return true; }
        }

        public override bool IsSecondaryContentVisible
        {
            get { return false; }
        }

        public override string ContentItemCountLabelText
        {
            get { return string.Empty; }
        }

        public override string SecondaryContentItemCountLabelText
        {
            get { return string.Empty; }
        }
    }

    /// <summary>
    /// Pairs a display name with the full file path of one job file.
    /// </summary>
    public class JobFileItem : DisplayItem
    {
        public JobFileItem(string name, string path)
        {
            Name = name;
            Path = path;
        }

        private string name;
        public string Name
        {
            get { return name; }
            private set
            {
                name = value;
                OnPropertyChanged(nameof(Name));
                // Mirrors the name into DisplayText, which the list shows and LoadSelectedNavItem
                // copies into JobFileName.
                DisplayText = value;
            }
        }

        private string path;
        public string Path
        {
            get { return path; }
            private set
            {
                path = value;
                OnPropertyChanged(nameof(Path));
            }
        }
    }

    /// <summary>
    /// Holds the settings edited by JobsViewModel.
    /// </summary>
    public class JobSaveSettings
    {
        public string Name { get; set; }
        public JobSaveMode Mode { get; set; }
        public TriggerDefinition Trigger { get; set; }
        public IEnumerable<IRule> Rules { get; set; }

        /// <summary>
        /// Valid only with a non-blank name, at least one rule, and a trigger that exists and
        /// reports itself valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return
                    !string.IsNullOrWhiteSpace(Name) &&
                     Rules != null &&
                     Rules.Any() &&
                     Trigger != null &&
                     Trigger.IsValid;
            }
        }

        public GenericConfigChangeLogEntry ToLogEntry()
        {
            // Any mode other than Create is logged as Updated.
            var name = "Scheduled Job [ " + Name + " ] " + (Mode == JobSaveMode.Create ? "Created" : "Updated");

            // Null rules inside the list yield empty names between the commas.
            var ruleNames = Rules == null || !Rules.Any() ? "No Rules Configured" : string.Join(", ", Rules.Select(r => r?.Name));

            // For name Nightly, mode Create and rules A and B, the description reads Scheduled Job
            // [ Nightly ] Created by, then the operator's log string, then | Rules: [ A, B ].
            var description = name + " by " + UmtOperator.Current.LogString + " | Rules: [ " + ruleNames + " ]";

            return new GenericConfigChangeLogEntry(name, description);
        }
    }
}
