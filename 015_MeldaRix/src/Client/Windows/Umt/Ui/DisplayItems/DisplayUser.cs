/*
 * Display item for one directory user. The constructor reads the email and validity from the
 * wrapped user. LoadAsync loads the user if needed and copies its fields into change-notifying
 * properties, and ClearDisplay sets most of them back to null. After each of these steps the
 * user's last error is copied into LastError and HasError so bindings can show failures. A null
 * user puts the item into an error state from the start.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Lorroro;

namespace MeldaRix.Client.Windows.Umt.Ui.DisplayItems
{
    public class DisplayUser : ADObjectDisplayItemBase<IUser>
    {
        #region private fields

        private bool isValid;
        private Exception lastError;
        private string firstname;
        private string lastname;
        private string email;
        private bool? isEnabled;
        private string sam;
        private string upn;
        private string company;

        #endregion private fields

        #region ctors

        public DisplayUser(IUser user)
            : base(user)
        {
            // A null user sets the error state and returns before the profiler or the email are
            // touched.
            if (obj == null)
            {
                HasError = true;
                IsValid = false;
                LastError = new Exception("NULL user passed to CTOR.");
                return;
            }

            // The AD profiler is attached to the user only while AD diagnostics are enabled.
            if (App.EnableADDiagnostics && user != null)
                user.Profiler = App.ADProfiler;

            Email = obj.Email;

            // Valid means IsEnabled is explicitly true and both the UPN and the display name are
            // non-blank; a null IsEnabled counts as not valid.
            IsValid = (obj.IsEnabled != null && obj.IsEnabled.Value && !String.IsNullOrWhiteSpace(obj.UserPrincipalName) && !String.IsNullOrWhiteSpace(obj.DisplayName));
            UpdateErrorConditions();
        }

        #endregion ctors

        #region properties

        public bool IsValid
        {
            get { return isValid; }
            protected set
            {
                isValid = value;
                OnPropertyChanged("IsValid");
            }
        }

        /// <summary>
        /// Copies the wrapped user's LastError. With no user, a new exception keeps HasError true.
        /// </summary>
        private void UpdateErrorConditions()
        {
            if (this.obj != null)
            {
                LastError = obj.LastError;
                HasError = (obj.LastError != null);
            }
            else
            {
                LastError = new Exception("NULL underlying user.");
                HasError = true;
            }
        }

        public Exception LastError
        {
            get { return lastError; }
            private set
            {
                lastError = value;
                OnPropertyChanged("LastError");
            }
        }

        #endregion properties

        #region IDisplayItem implementation

        /// <summary>
        /// Loading errors don't leave this method. Cancellations are dropped, other exceptions
        /// reach only the profiler when diagnostics are on, and the IsLoaded change is raised in
        /// finally on every path. With a null user, the call on obj throws and lands in the general
        /// catch.
        /// </summary>
        public override async Task LoadAsync(CancellationToken cancellation, IProgress<IDisplayItem> progress = null)
        {
            bool useProfiler = App.EnableADDiagnostics && App.ADProfiler != null;
            if (useProfiler)
                App.ADProfiler.AddEvent("DisplayUser.LoadAsync: {0}", DisplayText);

            try
            {
                // if user object not yet loaded, then load it
                if (!IsLoaded)
                    await obj.LoadAsync();

                // update the display properties
                FillDisplay();
                UpdateErrorConditions();
                return;
            }
            catch (OperationCanceledException) { /* eat cancelations for now */ }
            catch (Exception ex)
            {
                if (useProfiler)
                    App.ADProfiler.AddEvent(ex);
            }
            finally
            {
                OnPropertyChanged("IsLoaded");
            }
        }

        /// <summary>
        /// Email isn't copied here; it is set once, by the constructor.
        /// </summary>
        public override void FillDisplay()
        {
            base.FillDisplay();

            FirstName = obj.FirstName;
            LastName = obj.LastName;
            IsEnabled = obj.IsEnabled;
            SamAccountName = obj.SamAccountName;
            UserPrincipalName = obj.UserPrincipalName;
            Company = obj.Company;
            UpdateErrorConditions();
        }

        /// <summary>
        /// Email and IsEnabled keep their values here; the other copied name and account fields go
        /// back to null.
        /// </summary>
        public override void ClearDisplay()
        {
            IsFilled = false;
            FirstName = null;
            LastName = null;
            SamAccountName = null;
            UserPrincipalName = null;
            Company = null;
            UpdateErrorConditions();
        }

        #endregion IDisplayItem implementation

        public override bool IsLoaded
        {
            // Null-safe, so an item built on a null user reports not loaded instead of throwing.
            get { return (obj != null && obj.IsLoaded); }
        }

        /// <summary>
        /// Each setter in this class raises PropertyChanged even when the new value equals the old
        /// one.
        /// </summary>
        public string FirstName
        {
            get { return firstname; }
            private set
            {
                firstname = value;
                OnPropertyChanged("FirstName");
            }
        }

        public string LastName
        {
            get { return lastname; }
            private set
            {
                lastname = value;
                OnPropertyChanged("LastName");
            }
        }
        public string Email
        {
            get { return email; }
            private set
            {
                email = value;
                OnPropertyChanged("Email");
            }
        }
        public bool? IsEnabled
        {
            get { return isEnabled; }
            private set
            {
                isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public string SamAccountName
        {
            get { return sam; }
            private set
            {
                sam = value;
                OnPropertyChanged("SamAccountName");
            }
        }

        public string UserPrincipalName
        {
            get { return upn; }
            private set
            {
                upn = value;
                OnPropertyChanged("UserPrincipalName");
            }
        }

        public string Company
        {
            get { return company; }
            private set
            {
                company = value;
                OnPropertyChanged("Company");
            }
        }
    }
}
