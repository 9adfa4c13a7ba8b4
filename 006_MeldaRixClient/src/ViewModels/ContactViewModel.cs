namespace MeldaRix.Client.ViewModels
{
    using System;
    using System.Diagnostics;
    using MeldaRix.Api.Client.Extensions;
    using MeldaRix.Api.Client.Models;
    using MeldaRix.Client.Commands;
    using MeldaRix.Client.Core;
    using MeldaRix.Client.Core.Models;
    using MeldaRix.Client.Core.Models.Helpers;
    using MeldaRix.Client.Services;
    using MeldaRix.Client.ViewModels.Messages;
    using GalaSoft.MvvmLight.Ioc;
    using MeldaRix.Client.Core.Extensions;


    /// <summary>
    /// The view model for the <see cref="Contact"/> object.
    /// </summary>
    /// <seealso cref="MeldaRix.Client.ViewModels.SFViewModelBase" />
    [DebuggerDisplay("{GetType().Name}: {" + nameof(ContactDisplayName) + "}, IsLoaded = {" + nameof(IsLoaded) + "}")]
    public class ContactViewModel : SFViewModelBase, IComparable<ContactViewModel>
    {
        #region Fields

        /// <summary>
        /// Backing field for the <see cref="LoadCommand"/> property.
        /// </summary>
        private RelayCommand<Contact> loadCommand;

        /// <summary>
        /// Backing field for the <see cref="ViewCommand" /> property.
        /// </summary>
        private RelayCommand viewCommand;

        /// <summary>
        /// Backing field for the <see cref="CreateContactCommand" /> property.
        /// </summary>
        private RelayCommand createContactCommand;

        /// <summary>
        /// Backing field for the <see cref="CreateContactOverride" /> property.
        /// </summary>
        private Action createContactOverride;

        /// <summary>
        /// Backing field for the <see cref="Contact" /> property.
        /// </summary>
        private Contact contact;

        /// <summary>
        /// Backing field for the <see cref="IsSelected"/> property.
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// Backing field for the <see cref="ProfilePicture"/> property.
        /// </summary>
        private byte[] profilePicture;

        /// <summary>
        /// Backing field for the <see cref="HasAllInformation" /> property.
        /// </summary>
        private bool hasAllInformation;

        /// <summary>
        /// Backing field for the <see cref="ContactDisplayName" /> property.
        /// </summary>
        private string contactDisplayName;

        /// <summary>
        /// Backing field for the <see cref="LoadProfilePicture" /> property.
        /// </summary>
        private Action loadProfilePicture;

        /// <summary>
        /// Backing field for the <see cref="RequireCompanyInfo" /> property.
        /// </summary>
        private bool requireCompanyInfo;

        /// <summary>
        /// Backing field for the <see cref="RequireAllInformation" /> property.
        /// </summary>
        private bool requireAllInformation;

        /// <summary>
        /// Backing field for the <see cref="AddToPersonalAddressBook"/> property.
        /// </summary>
        private bool addToPersonalAddressbook;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ContactViewModel" /> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="appService">App service.</param>
        public ContactViewModel([NotNull][ServiceKey]string key, IAppService appService) : base(appService)
        {
            // Keeps the create command's enabled state in step with HasAllInformation, since
            // CanExecuteCreateContactCommand only reads that flag.
            this.PropertyChanged += (sender, args) => 
            {
                switch (args.PropertyName)
                {
                    case nameof(this.HasAllInformation):
                        // The handler is attached before the command exists, so a
                        // HasAllInformation change raised earlier would find it null.
                        if (this.CreateContactCommand != null)
                        {
                            this.CreateContactCommand.RaiseCanExecuteChanged();
                        }
                        break;
                }
            };

            this.Key = key;
            this.LoadCommand = new RelayCommand<Contact>(this.ExecuteLoadCommand);
            this.ViewCommand = new RelayCommand(this.ExecuteViewCommand);
            this.CreateContactCommand = new RelayCommand(this.ExecuteCreateContactCommand, this.CanExecuteCreateContactCommand);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the key.
        /// </summary>
        [NotNull]
        public string Key { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Resets the properties to their default values.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            this.Contact = null;
            this.ProfilePicture = null;
            this.IsSelected = false;
            this.HasAllInformation = false;
            // Only the field is cleared, so no ContactDisplayName change is raised here; the
            // Contact setter below raises it when the new contact is loaded.
            this.contactDisplayName = null; // just set the field so we don't raise property changed.
        }

        #endregion



        #region Public Properties

        /// <summary>
        /// Gets the load command.
        /// </summary>
        public RelayCommand<Contact> LoadCommand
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

        #endregion

        #region Protected Methods and Properties

        /// <summary>
        /// Executes the load command.
        /// </summary>
        /// <param name="contact">The contact.</param>
        protected virtual void ExecuteLoadCommand(Contact contact)
        {
            this.Reset();

            this.Contact = contact;

            this.IsLoaded = true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the view command.
        /// </summary>
        public RelayCommand ViewCommand
        {
            get
            {
                return this.viewCommand;
            }

            private set
            {
                if (this.viewCommand != value)
                {
                    this.viewCommand = value;
                    this.OnPropertyChanged();
                }
            }
        }

        #endregion

        #region Protected Virtual Methods

        /// <summary>
        /// Executes the view command.
        /// </summary>
        protected virtual void ExecuteViewCommand()
        {
            this.MessengerInstance.Send(new ViewContactMessage(this));
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the create contact command.
        /// </summary>
        public RelayCommand CreateContactCommand
        {
            get
            {
                return this.createContactCommand;
            }

            private set
            {
                if (this.createContactCommand != value)
                {
                    this.createContactCommand = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the action invoked by the <see cref="CreateContactCommand" />.
        /// </summary>
        public Action CreateContactOverride
        {
            get
            {
                return this.createContactOverride;
            }

            set
            {
                if (this.createContactOverride != value)
                {
                    this.createContactOverride = value;
                    this.OnPropertyChanged();
                }
            }
        }


        #endregion

        #region Protected Methods

        /// <summary>
        /// Executes the create contact command.
        /// </summary>
        protected virtual void ExecuteCreateContactCommand()
        {
            // With no override set, running the command does nothing.
            this.CreateContactOverride?.Invoke();
        }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        protected bool CanExecuteCreateContactCommand()
        {
            return this.HasAllInformation;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the contact.
        /// </summary>
        public Contact Contact
        {
            get
            {
                return this.contact;
            }
            set
            {
                if (this.contact != value)
                {
                    this.contact = value;
                    this.contactDisplayName = null;
                    this.OnPropertyChanged(nameof(this.FormattedEmail));
                    this.OnPropertyChanged(nameof(this.ContactDisplayName));
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ContactViewModel"/> is selected.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                // The selection message is sent on every assignment, even when the value does not
                // change.
                this.Set(ref this.isSelected, value);
                this.MessengerInstance.Send(new ContactSelectedMessage(this));
            }
        }

        /// <summary>
        /// Gets or sets the profile picture.
        /// </summary>
        public byte[] ProfilePicture
        {
            get
            {
                return this.profilePicture;
            }
            set
            {
                if (this.profilePicture != value)
                {
                    this.profilePicture = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the first name of the contact.
        /// </summary>
        public string FirstName
        {
            get
            {
                return this.Contact != null ? this.Contact.FirstName : string.Empty;
            }
            set
            {
                // Setting a field needs a loaded Contact; the getters fall back to an empty string
                // but the setters do not.
                this.Contact.FirstName = value;
                // Name and email feed the display name, so its cache is cleared before the change
                // is raised; Company does not take part and leaves the cache alone.
                this.contactDisplayName = null;
                this.RaisePropertyChanged(nameof(this.FirstName));
                this.RaisePropertyChanged(nameof(this.ContactDisplayName));
                this.RaisePropertyChanged(nameof(this.FormattedEmail));
                this.ComputeRequiredInformationComplete();
            }
        }

        /// <summary>
        /// Gets or sets the last name of the contact.
        /// </summary>
        public string LastName
        {
            get
            {
                return this.Contact != null ? this.Contact.LastName : string.Empty;
            }
            set
            {
                this.Contact.LastName = value;
                this.contactDisplayName = null;
                this.RaisePropertyChanged(nameof(this.LastName));
                this.RaisePropertyChanged(nameof(this.ContactDisplayName));
                this.RaisePropertyChanged(nameof(this.FormattedEmail));
                this.ComputeRequiredInformationComplete();
            }
        }

        /// <summary>
        /// Gets or sets the email address of the contact.
        /// </summary>
        public string Email
        {
            get
            {
                return this.Contact != null ? this.Contact.Email : string.Empty;
            }
            set
            {
                this.Contact.Email = value;
                this.contactDisplayName = null;
                this.RaisePropertyChanged(nameof(this.Email));
                this.RaisePropertyChanged(nameof(this.ContactDisplayName));
                this.RaisePropertyChanged(nameof(this.FormattedEmail));
                this.ComputeRequiredInformationComplete();
            }
        }

        /// <summary>
        /// Gets or sets the company of the contact.
        /// </summary>
        public string Company
        {
            get
            {
                return this.Contact != null ? this.Contact.Company : string.Empty;
            }
            set
            {
                this.Contact.Company = value;
                this.RaisePropertyChanged(nameof(this.Company));
                this.ComputeRequiredInformationComplete();
            }
        }


        /// <summary>
        /// Gets the formatted email which is a formatted string with the contact's full name and email address.
        /// If the contact is a distribution group or <see cref="ContactDisplayName"/> is the same as <see cref="Email"/>,
        /// there is no need to format this string so just return the display name unchanged.
        /// </summary>
        public string FormattedEmail
        {
            get
            {
                // Reading this throws if Contact is null, and the Contact setter raises its change
                // even when the contact is set to null.
                if (this.Contact.IsDistributionGroup() || 
                    this.ContactDisplayName == this.Email)
                {
                    return this.ContactDisplayName;
                }

                return $"{this.ContactDisplayName} <{this.Email}>";
            }
        }


        /// <summary>
        /// Gets a value indicating whether this instance has all required information to create a contact.
        /// </summary>
        public bool HasAllInformation
        {
            get
            {
                return this.hasAllInformation;
            }
            private set
            {
                if (this.hasAllInformation != value)
                {
                    this.hasAllInformation = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets the name of the contact display.
        /// </summary>
        public string ContactDisplayName
        {
            get
            {
                // The display name is cached on first read and only rebuilt after a setter or
                // Reset nulls the field; it throws if Contact is null.
                return this.contactDisplayName ?? (this.contactDisplayName = this.Contact.GetDisplayName());
            }
        }



        /// <summary>
        /// Gets or sets the action that loads the profile picture.
        /// </summary>
        public Action LoadProfilePicture
        {
            get
            {
                return this.loadProfilePicture;
            }

            set
            {
                if (this.loadProfilePicture != value)
                {
                    this.loadProfilePicture = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Company is required to create a contact.
        /// </summary>
        public bool RequireCompanyInfo
        {
            get
            {
                return this.requireCompanyInfo;
            }

            set
            {
                if (this.requireCompanyInfo != value)
                {
                    this.requireCompanyInfo = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all information is required to create a contact.
        /// </summary>
        public bool RequireAllInformation
        {
            get
            {
                return this.requireAllInformation;
            }

            set
            {
                if (this.requireAllInformation != value)
                {
                    this.requireAllInformation = value;
                    this.OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to add to personal address book.
        /// </summary>
        public bool AddToPersonalAddressBook
        {
            get
            {
                return this.addToPersonalAddressbook;
            }

            set
            {
                if (this.addToPersonalAddressbook != value)
                {
                    this.addToPersonalAddressbook = value;
                    this.OnPropertyChanged();
                }
            }
        }


        #endregion

        #region Public Methods

        /// <summary>
        /// Computes whether required is complete.
        /// </summary>
        public void ComputeRequiredInformationComplete()
        {
            // Distribution groups, or any contact when RequireAllInformation is off, always count
            // as complete, skipping even the email check.
            if (!this.RequireAllInformation || (this.Contact != null && this.Contact.IsDistributionGroup()))
            {
                this.HasAllInformation = true;
                return;
            }

            // determine if has all required information if this is a new contact.
            if (this.Contact != null && string.IsNullOrEmpty(this.Contact.Id))
            {
                if (string.IsNullOrWhiteSpace(this.FirstName) || string.IsNullOrWhiteSpace(this.LastName) ||
                    string.IsNullOrWhiteSpace(this.Email) || (this.RequireCompanyInfo && string.IsNullOrWhiteSpace(this.Company)))
                {
                    this.HasAllInformation = false;
                    return;
                }
            }

            // Every other path ends with the email check, so an existing contact with an invalid
            // email still reports incomplete.
            this.HasAllInformation = this.Email != null && WeakEmailValidation.IsValidEmailAddress(this.Email);
        }

        public void UpdateDisplayName()
        {
            this.RaisePropertyChanged(nameof(this.ContactDisplayName));
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Gets the view model id.
        /// </summary>
        /// <param name="contact">The contact.</param>
        /// <returns>System.String.</returns>
        public static string GetViewModelId(Contact contact)
        {
            // A contact with no Id is identified by its email, so two new contacts with the same
            // email share one id.
            return !string.IsNullOrWhiteSpace(contact.Id) 
                ? contact.Id 
                : contact.Email;
        }

        /// <summary>
        /// Gets the view model id.
        /// </summary>
        /// <returns>System.String.</returns>
        public string ViewModelId()
        {
            return GetViewModelId(this.Contact);
        }

        #endregion

        #region IComparable

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns>A value that indicates the relative order of the objects being compared. The return value has these meanings: Value Meaning Less than zero This instance precedes <paramref name="other" /> in the sort order.  Zero This instance occurs in the same position in the sort order as <paramref name="other" />. Greater than zero This instance follows <paramref name="other" /> in the sort order.</returns>
        public int CompareTo(ContactViewModel other)
        {
            // Ordering ignores case; contacts with the same display name compare equal. Other must
            // not be null.
            return string.Compare(this.ContactDisplayName, other.ContactDisplayName, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
