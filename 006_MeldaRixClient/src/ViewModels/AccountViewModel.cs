/*
 * Models one stored local account in an account list. It wraps an ILocalUser, derives a display
 * alias and URL from it, and tracks whether it is the app's current user. A PropertyChanged
 * handler re-checks SelectAccountCommand when IsActive or IsBusy changes. Selecting logs the
 * current user out and this user in. Removing deletes the user through the login service.
 */
using System;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.Services;
using MeldaRix.Client.Sync.AppModel;

namespace MeldaRix.Client.ViewModels
{
    public class AccountViewModel : SFViewModelBase, IComparable<AccountViewModel>
    {
        private ILocalUser user;
        private bool isActive;

        public AccountViewModel(IAppService appService)
            : base(appService)
        {
            // The handler is attached before the commands are created, so each case checks for
            // null first. Both IsActive and IsBusy feed CanExecuteSelectAccountCommand, so a
            // change to either must re-query it.
            this.PropertyChanged += (sender, args) =>
                                                     {
                                                         switch (args.PropertyName)
                                                         {
                                                             case "IsActive":
                                                                 if (this.SelectAccountCommand != null)
                                                                     this.SelectAccountCommand.RaiseCanExecuteChanged();
                                                                 break;
                                                             case "IsBusy":
                                                                 if (this.SelectAccountCommand != null)
                                                                     this.SelectAccountCommand.RaiseCanExecuteChanged();
                                                                 break;
                                                         }
                                                     };
            this.SelectAccountCommand = new AsyncRelayCommand(this.ExecuteSelectAccountCommand, this.CanExecuteSelectAccountCommand);
            this.RemoveAccountCommand = new AsyncRelayCommand(this.ExecuteRemoveAccountCommand);
        }

        public ILocalUser User
        {
            get => this.user;
            set
            {
                // Alias and AccountUrl are computed from User, so they are raised here along with
                // User. Assigning the same reference raises nothing.
                if (this.user != value)
                {
                    this.user = value;
                    this.OnPropertyChanged(nameof(this.Alias));
                    this.OnPropertyChanged(nameof(this.AccountUrl));
                    this.OnPropertyChanged(nameof(this.User));
                }
            }
        }

        public bool IsActive
        {
            get => this.isActive;
            set
            {
                if (value != this.isActive)
                {
                    this.isActive = value;
                    this.OnPropertyChanged(nameof(this.IsActive));
                }
            }
        }

        /// <summary>
        /// Falls back to Username when Alias is null or empty; for example, Alias "" with Username
        /// "sam" yields "sam".
        /// </summary>
        public string Alias => this.User == null
                         ? null 
                         : String.IsNullOrEmpty(this.User.Alias)
                               ? this.User.Username 
                               : this.User.Alias;

        public string AccountUrl => this.User == null 
                                    ? null 
                                    : $"https://{this.User.Subdomain}.{this.User.AppControlPlane}";

        public override void Reset()
        {
            base.Reset();
            this.IsActive = false;
            this.User = null;
        }

        public void Load(ILocalUser user)
        {
            this.User = user;
            // user must be non-null because its Id is read. With no one signed in, every account
            // loads inactive.
            this.IsActive = this.AppService.CurrentUser != null && user.Id == this.AppService.CurrentUser.Id;

            this.IsLoaded = true;
        }

        private AsyncRelayCommand selectAccountCommand;

        public AsyncRelayCommand SelectAccountCommand
        {
            get => this.selectAccountCommand;
            private set
            {
                if (this.selectAccountCommand != value)
                {
                    this.selectAccountCommand = value;
                    this.OnPropertyChanged(nameof(this.SelectAccountCommand));
                }
            }
        }

        protected virtual async Task ExecuteSelectAccountCommand()
        {
            this.IsBusy = true;
            // Logout runs before login so two users are not signed in together. The finally clears
            // IsBusy even if either call throws, which re-enables the command through the
            // PropertyChanged handler.
            try
            {
                await ServiceLocator.Current.GetInstance<ILoginService>().LogoutCurrentUserAsync(true).ConfigureAwait(AppConfig.ContinueOnCapturedContext);

                await ServiceLocator.Current.GetInstance<ILoginService>().LoginAsync(this.User).ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        protected virtual bool CanExecuteSelectAccountCommand()
        {
            // Disabled for the account that is already current, and while a switch or removal is
            // in progress.
            return !this.IsActive && !this.IsBusy;
        }

        private AsyncRelayCommand removeAccountCommand;

        public AsyncRelayCommand RemoveAccountCommand
        {
            get => this.removeAccountCommand;
            private set
            {
                if (this.removeAccountCommand != value)
                {
                    this.removeAccountCommand = value;
                    this.OnPropertyChanged(nameof(this.RemoveAccountCommand));
                }
            }
        }

        protected virtual async Task ExecuteRemoveAccountCommand()
        {
            this.IsBusy = true;
            var loginService = ServiceLocator.Current.GetInstance<ILoginService>();
            // The active account goes through DeleteCurrentUserAsync; any other goes through
            // DeleteUserAsync with its user cast to User.
            if (this.IsActive)
                await loginService.DeleteCurrentUserAsync()
                                  .ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            else
                await loginService.DeleteUserAsync((User)this.User)
                                  .ConfigureAwait(AppConfig.ContinueOnCapturedContext);
            this.IsBusy = false;
        }

        public int CompareTo(AccountViewModel other)
        {
            // A negative result puts this instance first: a null other sorts after it, and an
            // active instance comes before anything.
            if (other == null)
                return -1;

            if (this.IsActive)
                return -1;

            // sort by last successful connection
            if (other.IsActive)
                return 1;

            // The arguments are reversed so later logins come first: if this logged in after
            // other, Compare(other, this) is negative and this sorts earlier.
            return DateTimeOffset.Compare(other.User.LastLogin, this.User.LastLogin);
        }
    }
}
