namespace MeldaRix.Client.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using MeldaRix.Api.Client;
    using MeldaRix.Api.Client.Models;
    using MeldaRix.Client.Commands;
    using MeldaRix.Client.Core;
    using MeldaRix.Client.Core.Diagnostics;
    using MeldaRix.Client.Services;
    using MeldaRix.Client.ViewModels.Extensions;

    /// <summary>
    /// The view model for the <see cref="ContactsView" />.
    /// </summary>
    /// <seealso cref="MeldaRix.Client.ViewModels.SFViewModelBase" />
    public class ContactsViewModel : SFViewModelBase
    {
        #region Fields

        /// <summary>
        /// Backing field for the <see cref="LoadCommand" /> property.
        /// </summary>
        private RelayCommand loadCommand;

        /// <summary>
        /// Backing field for the <see cref="Contacts" /> property.
        /// </summary>
        private IEnumerable<ContactViewModel> contacts;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ContactsViewModel" /> class.
        /// </summary>
        /// <param name="appService">The application service.</param>
        public ContactsViewModel(IAppService appService)
            : base(appService)
        {
            // The command has no can-execute check, so it can be started again while a load is
            // still running.
            this.LoadCommand = new RelayCommand(this.ExecuteLoadCommand);
        }

        #region Public Methods

        /// <summary>
        /// Resets the properties to their default values.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            this.Contacts = null;
        }

        #endregion

        #region Protected Virtual Methods

        /// <summary>Executes the load command.</summary>
        [Interceptor]
        protected virtual async void ExecuteLoadCommand()
        {
            // Reset clears Contacts first, so the view shows an empty list rather than stale
            // contacts while the new load runs.
            this.Reset();

            this.IsBusy = true;

            // IsLoaded is set only when LoadAddressBook finishes without throwing; IsBusy is
            // cleared after SafeActionExecute whether or not the load succeeded.
            await SafeActionExecute(async () => await this.LoadAddressBook(), ContactsBreadcrumb.Load);

            this.IsBusy = false;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the load command.
        /// </summary>
        public RelayCommand LoadCommand
        {
            get
            {
                return this.loadCommand;
            }

            private set
            {
                if (this.loadCommand != value)
                {
                    this.loadCommand = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets the contacts.
        /// </summary>
        public IEnumerable<ContactViewModel> Contacts
        {
            get
            {
                return this.contacts;
            }

            set
            {
                if (this.contacts != value)
                {
                    this.contacts = value;
                    this.OnPropertyChanged();
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>Loads the address book.</summary>
        /// <returns>Task.</returns>
        private async Task LoadAddressBook()
        {
            // The list type is sent as the lower-cased name of the enum member, so renaming
            // AddressListType.AccountDefault changes the request.
            var contacts = await this.AppService.MeldaRixClient.Accounts.GetAddressBook(AddressListType.AccountDefault.ToString().ToLower())
                .ExecuteAsync().ConfigureAwait(AppConfig.ContinueOnCapturedContext);

            // The projection is lazy: each enumeration of Contacts runs ToViewModel again and
            // yields new view model instances, so selection state set on one pass is not seen on
            // the next.
            this.Contacts = contacts.Feed.Select(x => x.ToViewModel());

            this.IsLoaded = true;
        }

        #endregion
    }
}
