/*
 * Saves a job definition to a file under Configuration.JobsPath. Optionally, it also registers a
 * scheduled task that runs the job processor on that file. The file name comes from the settings
 * name, or a default name when that is blank. An existing file is replaced only after the user
 * confirms. With no rules, the save stops before writing anything. Credentials from the current
 * domain state and the app are packed into a DTO built with a protected-data provider. The
 * task-scheduler wrapper is disposed in finally whether or not it was used.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using MeldaRix.Lorroro.ViewModels;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Attempts to save the specified Job.
    /// Requires the specified parameter to be a JobSaveSettings.
    /// </summary>
    public sealed class SaveJobCommand : UmtCommand
    {
        /// <summary>
        /// Can Execute: true if parameter is a JobSaveSettings and JobSaveSettings.IsValid.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            JobSaveSettings jobSettings = parameter as JobSaveSettings;
            return (null != jobSettings && jobSettings.IsValid);
        }

        public override void Execute(object parameter)
        {
            JobSaveSettings jobSettings = parameter as JobSaveSettings;
            // The check is repeated here because Execute can be called without a prior CanExecute.
            if (null == jobSettings || false == jobSettings.IsValid) return;

            Configuration.LogInformationAsync(string.Format("Saving Job [ {0} ] ...", jobSettings.Name));

            TaskSchedulerWrapper ts = null;
            try
            {
                // initialize job file name
                string jobName = string.IsNullOrWhiteSpace(jobSettings.Name) ? Configuration.DefaultJobFileName : jobSettings.Name;
                // Path.ChangeExtension replaces any existing extension. For example, a name of
                // "Nightly.v2" keeps only "Nightly" before the job extension is added.
                string jobFile = Path.ChangeExtension(jobName, Configuration.JobFileExtension);
                string jobFilePath = Path.Combine(Configuration.JobsPath, jobFile);

                // If the user declines the overwrite, no file is written. Task creation below
                // still runs when the mode requests it, and the task points at the existing file.
                bool createNewJobFile = true;
                if (File.Exists(jobFilePath))
                {
                    createNewJobFile = (MessageBox.Show("A Schedule has already been created for UMT.  Scheduling the current set of active rules will overwrite the previous rule configuration." + Environment.NewLine + "Do you wish to proceed?",
                                                        "UMT Schedule Exists",
                                                        MessageBoxButton.YesNo,
                                                        MessageBoxImage.Exclamation) == MessageBoxResult.Yes);

                    if (createNewJobFile)
                    {
                        Configuration.LogInformationAsync("Replacing existing job file.");
                    }
                }
                if (createNewJobFile)
                {
                    // With no rules no file is written and the save stops here.
                    if (null == jobSettings.Rules || false == jobSettings.Rules.Any())
                    {
                        // The return happens inside the try, so finally still runs, with ts still
                        // null.
                        OnCompleted("No Active rules to schedule.", false);
                        return;
                    }
                    else
                    {
                        // Create the Sfadi job schedule and save to a file.
                        var coreRulesDto = jobSettings.Rules.Select(r => r.ToDto()).ToArray();
                        var jobDto = new SfadiSyncJob
                        {
                            JobID = Guid.NewGuid().ToString(),
                            Rules = coreRulesDto,
                            DomainCreds = App._CurrentDomainState.CredentialProvider.ToDomainCredentials(),
                            MeldaRixCreds = App._sfcreds,
                            AllowDisables = App._UmtConfig.AllowDisables,
                        };

                        SfadiSyncJobDto saveJob;
                        // The provider is disposed once the DTO is built and before the file is
                        // written, so Save does not depend on it.
                        using (ProtectedDataProvider protectedData = Configuration.GetProtectedDataProvider())
                        {
                            saveJob = new SfadiSyncJobDto(jobDto, protectedData);
                        }
                        saveJob.Save(jobFilePath);
                    }
                }

                // Now configure Windows Task Scheduler to run the job.
                if (SaveJobMode.CreateNewTask == jobSettings.Mode)
                {
                    Configuration.LogInformationAsync("Creating new task in Windows Task Scheduler.");
                    ts = new TaskSchedulerWrapper();
                    ts.LoadTasks();
                    string taskName = Configuration.BuildTaskName(jobName);
                    // Only the bare file name is passed after the "commit" verb, quoted so that
                    // names with spaces stay one argument.
                    string arguments = string.Format("{0} \"{1}\"", "commit", jobFile);
                    ts.CreateTask(taskName, Configuration.TaskDescription, Configuration.JobProcessorAppPath, arguments, jobSettings.Trigger, true, true);
                }

                // Completion is reported after both file and task steps, including the case where
                // the overwrite was declined.
                OnCompleted();
            }
            catch (Exception ex)
            {
                ErrorHandler(ex);
            }
            finally
            {
                // ts is non-null only when the CreateNewTask branch ran.
                if (null != ts) ts.Dispose();
            }
        }

    }
}
