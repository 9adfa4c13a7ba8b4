/*
 * Holds the list of local accounts and the command for adding another. LoadAsync rebuilds Accounts
 * from every user the local user service returns. It wraps each user in an AccountViewModel and
 * places it with InsertSorted; those items compare as active first, then latest login.
 * AddAccountCommand only posts a message, and whether it is enabled depends on IsBusy and
 * IsOnline, which the PropertyChanged handler watches.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Commands;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Messages;
using MeldaRix.Client.Services;
using MeldaRix.Client.Sync.AppModel;
using MeldaRix.Client.Sync.Services;

namespace MeldaRix.Client.ViewModels
{
    public class AccountsViewModel : SFViewModelBase
    {
        public ObservableCollection<AccountViewModel> Accounts { get; } = new ObservableCollection<AccountViewModel>();

        public AccountsViewModel(IAppService appService)
            : base(appService)
        {
            // Registered before AddAccountCommand exists, hence the null checks in each case.
            this.PropertyChanged += (sender, args) =>
                                                     {
                                                         switch (args.PropertyName)
                                                         {
                                                             case "IsBusy":
                                                                 if (this.AddAccountCommand != null)
                                                                     this.AddAccountCommand.RaiseCanExecuteChanged();
                                                                 break;
                                                             case "IsOnline":
                                                                 if (this.AddAccountCommand != null)
                                                                     this.AddAccountCommand.RaiseCanExecuteChanged();
                                                                 break;
                                                         }
                                                     };
            // when IsBusy or IsOnline changes, update our can do actions
            this.AddAccountCommand = new RelayCommand(this.ExecuteAddAccountCommand, this.CanExecuteAddAccountCommand);
        }

        public override void Reset()
        {
            base.Reset();
            this.Accounts.Clear();
        }

        public  async Task LoadAsync()
        {
            this.IsBusy = true;
            // Clearing first makes repeated loads replace the list instead of appending
            // duplicates. IsBusy stays true for the whole fetch and rebuild, which keeps
            // AddAccountCommand disabled.
            this.Accounts.Clear();
            var users = await ServiceLocator.Current.GetInstance<ILocalUserService>().GetAllAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            foreach (var user in users)
            {
                // Each user gets a fresh view model. Load sets its active flag by matching Ids
                // against the current user.
                var accountViewModel = new AccountViewModel(this.AppService);
                accountViewModel.Load(user);
                this.Accounts.InsertSorted(accountViewModel);
            }

            this.IsLoaded = true;
            this.IsBusy = false;
        }

        private RelayCommand addAccountCommand;

        public RelayCommand AddAccountCommand
        {
            get => this.addAccountCommand;
            private set
            {
                if (this.addAccountCommand != value)
                {
                    this.addAccountCommand = value;
                    this.OnPropertyChanged(nameof(this.AddAccountCommand));
                }
            }
        }

        protected virtual void ExecuteAddAccountCommand()
        {
            // Only sends AddAccountMessage; whatever receives that message performs the actual
            // add.
            this.MessengerInstance.Send(new AddAccountMessage());
        }

        protected virtual bool CanExecuteAddAccountCommand()
        {
            // IsOnline must be exactly true, so the command stays disabled while busy or offline.
            return !this.IsBusy && this.IsOnline == true;
        }
    }
}
