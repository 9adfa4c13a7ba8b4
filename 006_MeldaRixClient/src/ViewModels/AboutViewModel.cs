/*
 * View model for a screen that sends diagnostic logs along with a user-entered description. Load
 * must supply a non-empty share ID before SendLogs can run, because its CanExecute also requires
 * that the model is not busy. A PropertyChanged handler re-evaluates the command whenever IsBusy
 * or ShareId changes. Running the command reads the current user from the app service and passes
 * the share ID, user ID, description and version to the reporting service. It then broadcasts the
 * returned report path, and Reset clears the loaded values.
 */
using System;
using System.Threading.Tasks;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.ViewModels.Messages;
using MeldaRix.Client.Services;
using MeldaRix.Client.Commands;

namespace MeldaRix.Client.ViewModels
{
    public class AboutViewModel : SFViewModelBase
    {

        private RelayCommand sendLogs;

        public AboutViewModel(IAppService appService)
            : base(appService)
        {
            // The null check covers notifications that arrive before the command is created a few
            // statements below.
            this.PropertyChanged += (sender, args) =>
                {
                    var property = args.PropertyName;
                    switch (property)
                    {
                        case "IsBusy":
                        case "ShareId":
                            if (SendLogs != null) SendLogs.RaiseCanExecuteChanged();
                            break;
                    }
                };

            SendLogs = new RelayCommand(ExecuteSendLogs, CanExecuteSendLogs);
        }

        public override void Reset()
        {
            base.Reset();
            this.Description = string.Empty;
            // Clearing ShareId makes CanExecuteSendLogs return false until Load supplies a share
            // ID again.
            this.ShareId = null;
            this.AppVersion = null;
        }

        /// <summary>
        /// Call this to initialize properties when navigating.
        /// </summary>
        /// <param name="shareId">The ID of the accessing user's personal share.</param>
        /// <param name="appVersion">Optional version as would appear in app update installation listings.</param>
        public void Load(String shareId, String appVersion = null) {
            this.ShareId = shareId;
            this.AppVersion = appVersion;
            IsLoaded = true;
        }

        public RelayCommand SendLogs
        {
            get
            {
                return this.sendLogs;
            }
            private set
            {
                // Equal assignments are ignored, so no redundant SendLogs notification is raised.
                if (this.sendLogs == value)
                {
                    return;
                }
                this.sendLogs = value;
                this.OnPropertyChanged("SendLogs");
            }
        }

        [InterceptorAttribute]
        private async void ExecuteSendLogs()
        {
            // Returns early while a previous send is still running; setting IsBusy below also
            // raises the change that disables the command.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            Func<Task> actionAsync = async () =>
            {
                var currentUser = AppService.CurrentUser;
                // When no user is signed in, a null user ID is sent rather than failing.
                var userId = currentUser != null ? currentUser.Id : null;
                var reportPath = await AppService.ReportingService.SendLogsAsync(this.ShareId, userId, false, this.Description, AppVersion).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
                MessengerInstance.Send(new SendLogsCompleteMessage(reportPath));
            };
            // The work is passed as a delegate along with a breadcrumb tag, and IsBusy is reset
            // only after this await completes.
            await SafeActionExecute(actionAsync, AboutBreadcrumb.SendLogs).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            IsBusy = false;
        }

        private bool CanExecuteSendLogs()
        {
            // Example: a ShareId of null or "", or IsBusy true, gives false.
            return !IsBusy && !String.IsNullOrEmpty(this.ShareId);
        }

        private string description;
        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                if (description != value)
                {
                    description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        private String appVersion;
        public String AppVersion
        {
            get
            {
                return this.appVersion;
            }
            set {
                if (this.appVersion != value)
                {
                    this.appVersion = value;
                    this.OnPropertyChanged("AppVersion");
                }
            }
        }

        private String shareId;
        public String ShareId
        {
            get
            {
                return this.shareId;
            }
            set
            {
                if (this.shareId != value)
                {
                    this.shareId = value;
                    this.OnPropertyChanged("ShareId");
                }
            }
        }
    }
}
