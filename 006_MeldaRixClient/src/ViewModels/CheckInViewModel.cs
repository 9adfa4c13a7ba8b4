/*
 * Loads a file and its check-in mode, then lets the UI check the file in, check it in with a note,
 * or discard its check-out. Either LoadAsync overload builds a CapabilityService for the file's
 * address and loads it, then asks CheckInActions for the current File and CheckInMode. Each
 * command's availability depends on IsBusy, File and Mode, and changes to those three properties
 * re-query the commands. Capabilities is assigned only by LoadAsync, so the check-in and discard
 * commands, which read it to pick a breadcrumb, rely on a load having run first. After a
 * successful action, each command clears the file's check-out info, updates any matching item view
 * model, sends a message and raises its completion event.
 */
using System;
using System.Threading.Tasks;
using NullGuardEx;
using MeldaRix.Api.Client.Extensions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Actions;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.Services;
using MeldaRix.Client.ViewModels.Messages;

namespace MeldaRix.Client.ViewModels
{
    public class CheckInViewModel : SFViewModelBase
    {
        #region Events

        /// <summary>
        /// Shared signature for the three completion events, which pass only the sender.
        /// </summary>
        public delegate void CheckActionCompleteHandler(object sender);

        /// <summary>
        /// Raised after every check-in attempt, once IsBusy is false, whether or not the action
        /// succeeded.
        /// </summary>
        public event CheckActionCompleteHandler CheckInComplete;

        public event CheckActionCompleteHandler CheckInWithNoteComplete;

        public event CheckActionCompleteHandler DiscardCheckOutComplete;

        #endregion

        #region Observable Properties

        /// <summary>
        /// Holds the file being acted on, which the commands read and, after success, change in
        /// place through ClearCheckOutInfo.
        /// </summary>
        private File _File;

        public File File
        {
            get { return _File; }
            private set
            {
                // Skips assignments that change nothing, so command states are not re-queried when
                // the value is unchanged.
                if (_File == value) return;
                _File = value; 
                this.OnPropertyChanged("File");
            }
        }

        /// <summary>
        /// Mode comes from the load result's second item and is passed to the CanCheckIn,
        /// CanDiscardCheckOut and action calls.
        /// </summary>
        private CheckInMode _Mode;

        public CheckInMode Mode
        {
            get { return _Mode; }
            private set
            {
                if (_Mode == value) return;
                _Mode = value; 
                this.OnPropertyChanged("Mode");
            }
        }

        /// <summary>
        /// Picks between CheckInBreadcrumb and FileLockBreadcrumb by whether the server supports
        /// check-out.
        /// </summary>
        private CapabilityService _Capabilities;

        private CapabilityService Capabilities
        {
            get { return _Capabilities; }
            set
            {
                if (_Capabilities == value) return;
                _Capabilities = value;
                this.OnPropertyChanged("Capabilities");
            }
        }

        #endregion

        #region Constructor

        public CheckInViewModel(IAppService appService) : base(appService)
        {
            // Commands re-query their can-execute state only on these three property names, since
            // CanExecute depends on exactly IsBusy, File and Mode.
            PropertyChanged += (sender, args) =>
            {
                switch (args.PropertyName)
                {
                    case "IsBusy":
                    case "File":
                    case "Mode":
                        // The null checks cover notifications that arrive before the commands
                        // below are assigned.
                        if (CheckInCommand != null) CheckInCommand.RaiseCanExecuteChanged();
                        if (CheckInWithNoteCommand != null) CheckInWithNoteCommand.RaiseCanExecuteChanged();
                        if (DiscardCheckOutCommand != null) DiscardCheckOutCommand.RaiseCanExecuteChanged();
                        break;
                    default:
                        break;
                }
            };

            // Initialize commands
            CheckInCommand = new AsyncRelayCommand(ExecuteCheckInCommand, CanExecuteCheckInCommand);
            CheckInWithNoteCommand = new AsyncRelayCommand<string>(ExecuteCheckInWithNoteCommand, CanExecuteCheckInWithNoteCommand);
            DiscardCheckOutCommand = new RelayCommand(ExecuteDiscardCheckOutCommand, CanExecuteDiscardCheckOutCommand);
        }

        #endregion

        #region Reset Method

        /// <summary>
        /// Clears File, and the resulting File notification refreshes the command states; Mode and
        /// Capabilities keep their last values.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            File = null;
        }

        #endregion

        #region LoadAsync Method

        [Interceptor]
        public async Task LoadAsync(File file)
        {
            // Guards file.url, which is the address handed to CapabilityFactory on the next line.
            Constraint.NotNull(() => file.url);
            this.Capabilities = CapabilityFactory.GetInstance(this.AppService, file.url);
            // Capabilities must finish loading before SupportsCheckOut is read for the breadcrumb
            // choice.
            await Capabilities.LoadAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            BreadcrumbBase breadcrumb = this.Capabilities.SupportsCheckOut() ? (BreadcrumbBase)CheckInBreadcrumb.Load : FileLockBreadcrumb.Load;
            ActionResult<Tuple<File, CheckInMode>> result = await this.ExecuteActionAsync(this.ActionService.CheckInActions.LoadAsync(file, this.Capabilities), breadcrumb, false)
                .ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            // On failure, File, Mode and IsLoaded keep their earlier values; IsBusy is cleared in
            // both cases.
            if (result.Success)
            {
                // The load returns a pair: Item1 is the refreshed File and Item2 its CheckInMode.
                File = result.Result.Item1;
                Mode = result.Result.Item2;
                IsLoaded = true;
            }
            IsBusy = false;
        }

        #endregion

        #region LoadAsync Method

        [Interceptor]
        public async Task LoadAsync([CheckNull] Uri uri)
        {
            // Same flow as the File overload, starting from a bare address, and it also marks the
            // view model busy while loading.
            IsBusy = true;
            this.Capabilities = CapabilityFactory.GetInstance(this.AppService, uri);
            await Capabilities.LoadAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            BreadcrumbBase breadcrumb = this.Capabilities.SupportsCheckOut() ? (BreadcrumbBase)CheckInBreadcrumb.Load : FileLockBreadcrumb.Load;
            ActionResult<Tuple<File, CheckInMode>> result = await this.ExecuteActionAsync(this.ActionService.CheckInActions.LoadAsync(uri, this.Capabilities), breadcrumb, false)
                .ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            if (result.Success)
            {
                File = result.Result.Item1;
                Mode = result.Result.Item2;
                IsLoaded = true;
            }
            IsBusy = false;
        }

        #endregion

        #region CheckInCommand

        private AsyncRelayCommand _CheckInCommand;

        public AsyncRelayCommand CheckInCommand
        {
            get { return _CheckInCommand; }
            private set
            {
                if (_CheckInCommand == value) return;
                _CheckInCommand = value; 
                this.OnPropertyChanged("CheckInCommand");
            }
        }

        /// <summary>
        /// False while busy; otherwise CheckInActions decides from the current File and Mode.
        /// </summary>
        protected bool CanExecuteCheckInCommand()
        {
            return !this.IsBusy && this.ActionService.CheckInActions.CanCheckIn(this.File, this.Mode);
        }

        [Interceptor]
        public async Task ExecuteCheckInCommand()
        {
            IsBusy = true;
            // The start event is sent before the action and the finish event after it, carrying
            // result.EventResult whatever the outcome.
            this.AppService.ReportingService.SendEvent(EventAction.GetCheckInStart());
            BreadcrumbBase styleCheck = this.Capabilities.SupportsCheckOut() ? (BreadcrumbBase)CheckInBreadcrumb.CheckIn : FileLockBreadcrumb.CheckIn;
            ActionResult result = await this.ExecuteActionAsync(this.ActionService.CheckInActions.CheckInAsync(File, this.Mode), styleCheck, false)
                .ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            this.AppService.ReportingService.SendEvent(EventAction.GetCheckInFinish(result.EventResult));
            if (result.Success)
            {
                // Clears the check-out info on the shared File object, then tells a matching item
                // view model, if one exists, so list views reflect the check-in.
                this.File.ClearCheckOutInfo();
                ItemViewModel item;
                if (ViewModelLocator.Current.TryGetItemViewModel(File, out item)) { item.OnFileCheckedIn(); }

                Messenger.Current.Send(new CheckInCompleteMessage(this.File));
            }
            IsBusy = false;
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot cause a null invocation.
            var checkInCompleteHandler = this.CheckInComplete;
            if (checkInCompleteHandler != null)
                checkInCompleteHandler(this);
        }

        #endregion
        #region CheckInWithNoteCommand

        private AsyncRelayCommand<string> _CheckInWithNoteCommand;

        public AsyncRelayCommand<string> CheckInWithNoteCommand
        {
            get { return _CheckInWithNoteCommand; }
            private set
            {
                if (_CheckInWithNoteCommand == value) return;
                _CheckInWithNoteCommand = value; 
                this.OnPropertyChanged("CheckInWithNoteCommand");
            }
        }

        /// <summary>
        /// The note argument is not used here; availability depends only on IsBusy, File and Mode.
        /// </summary>
        public bool CanExecuteCheckInWithNoteCommand(string note)
        {
            return !this.IsBusy && ActionService.CheckInActions.CanCheckInWithNote(this.File, this.Mode);
        }

        [Interceptor]
        public async Task ExecuteCheckInWithNoteCommand(string note)
        {
            IsBusy = true;
            this.AppService.ReportingService.SendEvent(EventAction.GetCheckInStart());
            // Unlike the other two actions, this always uses CheckInBreadcrumb and passes the note
            // instead of the Mode.
            ActionResult result = await this.ExecuteActionAsync(this.ActionService.CheckInActions.CheckInWithNoteAsync(this.File, note), CheckInBreadcrumb.CheckInWithNote, false)
                .ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            this.AppService.ReportingService.SendEvent(EventAction.GetCheckInFinish(result.EventResult));
            if (result.Success)
            {
                this.File.ClearCheckOutInfo();
                ItemViewModel item;
                if (ViewModelLocator.Current.TryGetItemViewModel(File, out item)) { item.OnFileCheckedIn(); }

                Messenger.Current.Send(new CheckInCompleteMessage(this.File));
            }
            IsBusy = false;
            var checkInWithNoteCompleteHandler = this.CheckInWithNoteComplete;
            if (checkInWithNoteCompleteHandler != null)
                checkInWithNoteCompleteHandler(this);
        }

        #endregion
        #region DiscardCheckOutCommand

        private RelayCommand _DiscardCheckOutCommand;

        public RelayCommand DiscardCheckOutCommand
        {
            get { return _DiscardCheckOutCommand; }
            private set
            {
                if (_DiscardCheckOutCommand == value) return;
                _DiscardCheckOutCommand = value; 
                this.OnPropertyChanged("DiscardCheckOutCommand");
            }
        }

        /// <summary>
        /// False while busy; otherwise CheckInActions decides from the current File and Mode.
        /// </summary>
        public bool CanExecuteDiscardCheckOutCommand()
        {
            return !this.IsBusy && this.ActionService.CheckInActions.CanDiscardCheckOut(this.File, this.Mode);
        }

        [Interceptor]
        public async void ExecuteDiscardCheckOutCommand()
        {
            IsBusy = true;
            this.AppService.ReportingService.SendEvent(EventAction.GetDiscardCheckOutStart());
            // Breadcrumb choice follows the same check-out versus file-lock split as check-in.
            BreadcrumbBase styleCheck = this.Capabilities.SupportsCheckOut() ? (BreadcrumbBase)CheckInBreadcrumb.DiscardCheckOut : FileLockBreadcrumb.DiscardCheckOut;
            ActionResult result = await this.ExecuteActionAsync(this.ActionService.CheckInActions.DiscardCheckOutAsync(File, this.Mode), styleCheck, false)
                .ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            this.AppService.ReportingService.SendEvent(EventAction.GetDiscardCheckOutFinish(result.EventResult));
            if (result.Success)
            {
                this.File.ClearCheckOutInfo();
                ItemViewModel item;
                // After a successful discard, the item view model is notified through
                // OnFileCheckedIn, the same call check-in uses.
                if (ViewModelLocator.Current.TryGetItemViewModel(File, out item)) { item.OnFileCheckedIn(); }

                // This message goes through the instance's MessengerInstance, whereas both
                // check-in commands use Messenger.Current.
                this.MessengerInstance.Send(new DiscardCheckOutCompleteMessage(this.File));
            }
            IsBusy = false;
            // Raised after every discard attempt, once IsBusy is false, whether or not it
            // succeeded.
            var discardCheckOutCompleteHandler = this.DiscardCheckOutComplete;
            if (discardCheckOutCompleteHandler != null)
                discardCheckOutCompleteHandler(this);
        }

        #endregion
    }
}
