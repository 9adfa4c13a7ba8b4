/*
 * Writes a scheduled sync job file from the given save settings. In Create mode it also registers
 * a Windows Task Scheduler task that runs the job processor against that file.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using MeldaRix.Lorroro;
using MeldaRix.Lorroro.ViewModels;
using MeldaRix.Client.Windows.Umt.Core;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using MeldaRix.Client.ViewModels;
namespace MeldaRix.Client.Windows.Umt.Ui.Commands
{
    public sealed class SaveJobCommand : UmtCommand
    {
        public override bool CanExecute(object parameter)
        {
            var vm = parameter as JobSaveSettings;
            return vm != null && (vm.IsValid);
        }

        public override void Execute(object parameter)
        {
            // Execute repeats the CanExecute checks and returns silently if they fail, without
            // raising Completed.
            if (!(parameter is JobSaveSettings vm))
            {
                return;
            }
            if (!vm.IsValid)
            {
                return;
            }

            var umtLogger = ServiceLocator.Current.GetInstance<IUmtLoggingProvider>();

            TaskSchedulerWrapper tsw = null;


            try
            {
                // A blank name falls back to the default name. The extension is then replaced, so
                // "Nightly" becomes "Nightly" plus the job extension under JobsPath.
                string sJobFileName = 
				string.IsNullOrWhiteSpace(vm.Name) ? Configuration.DefaultJobFileName : vm.Name;
                var fName = Path.ChangeExtension(sJobFileName, Configuration.JobFileExtension);
                
				string jobFilePath = Path.Combine(Configuration.JobsPath, fName);

                bool bOverwrite = true;
                // If the file exists, answering No keeps the existing file untouched; the
                // scheduler step below still depends only on Mode.
                if (File.Exists(jobFilePath))
                {

                    bOverwrite = (MessageBox.Show(Lorroro.Properties.Resources.Confirm_ScheduledJobOverwrite_Message,
                        Lorroro.Properties.Resources.Confirm_ScheduledJobOverwrite_Title,
                        MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes);

                }

                if (bOverwrite)
                {
                    // With no rules, no file is written, and the message is reported as the result
                    // with success left false.
                    if (vm.Rules == null || !vm.Rules.Any())
                    {

                        OnCompleted(Lorroro.Properties.Resources.Message_NoRulesToSchedule);
                    }
                    else
                    {
                        var dtos = vm.Rules.Select(r => r.ToDto()).ToArray();

                        // Each save gets a fresh GUID as JobID. Credentials come from the current
                        // domain state and App.Sfcreds.
                        var syncJ = new SfadiSyncJob
                        {
                            JobID = Guid.NewGuid().ToString(),

                            Rules = dtos,

                            DomainCreds = App.CurrentDomainState.CredentialProvider.ToDomainCredentials(),

                            MeldaRixCreds = App.Sfcreds,

                            AllowDisables = App.UmtConfig.AllowDisables
                        };


                        SfadiSyncJobDto jobDto;

                        // The protection provider is disposed as soon as the DTO is constructed,
                        // so the DTO must finish using it inside its constructor.
                        using (var pd = Configuration.GetProtectedDataProvider())
                        {
                            jobDto = new SfadiSyncJobDto(syncJ, pd);

                        }

                        umtLogger.Report(vm.ToLogEntry());

                        jobDto.Save(jobFilePath);
                    }
                }

                if (vm.Mode == JobSaveMode.Create)
                {

                    tsw = new TaskSchedulerWrapper();
                    tsw.LoadTasks();
                    var taskName = Configuration.BuildTaskName(sJobFileName);

                    // The quotes keep file names with spaces as one argument. The task name is
                    // built from the name without its extension.
                    var jobArguments = "commit \"" + fName + "\"";
                    tsw.CreateTask(taskName, Configuration.TaskDescription,
                        Configuration.JobProcessorAppPath, jobArguments,
                        vm.Trigger);

                    string msg = "Windows Task Scheduler Task [ " + taskName + " ] Created";

                    umtLogger.Report(new GenericConfigChangeLogEntry(msg, msg + " by " + UmtOperator.Current.LogString));
                   
                }

             

                OnCompleted(success: true);


            }
            catch (Exception ex)
            {
                ErrorHandler(ex);

            }
            finally
            {
                // tsw is non-null only when Create mode reached construction, so this disposes
                // exactly the wrapper that was created.
                tsw?.Dispose();
            }
        }
    }
}
