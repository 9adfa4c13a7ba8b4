/*
 * Read-only wrapper over an SfadiUser whose properties read straight through to the user object on
 * each get. They raise no change notifications of their own. The text is the user's first and last
 * name. It is built in the constructor and again on each selection, and ClearDisplay empties it on
 * unselection.
 */
using MeldaRix.Client.Logging.Analytics;
using System.Security.Principal;

namespace MeldaRix.Lorroro
{
    public sealed class DisplaySfadiUser :
        DisplayItem
    {
        public DisplaySfadiUser(SfadiUser user)
        {
            User = user;
            // User must be assigned first, because FillDisplay reads FirstName and LastName
            // through it.
            FillDisplay();
        }

        public SfadiUser User { get; private set; }

        public bool? IsDisabled
        {
            get
            {
                return User.IsDisabled;
            }
        }

        public string PrimaryEmail
        {
            get
            {
                return User.PrimaryEmail;
            }
        }

        public string LastName
        {
            get
            {
                return User.LastName;
            }
        }

        public string FirstName
        {
            get
            {
                return User.FirstName;
            }
        }

        public string ADGuid
        {
            get
            {
                return User.ADGuid;
            }
        }
        public string UPN
        {
            get
            {
                return User.UPN;
            }
        }
        public string SamAccountName
        {
            get
            {
                return User.SamAccountName;
            }
        }
        public string Company
        {
            get
            {
                return User.Company;
            }
        }
        public string DefaultZoneId
        {
            get
            {
                return User.DefaultZoneId;
            }
        }
        /// <summary>
        /// Exposes the user's CustomQuotaLimit under this name; a null value passes through
        /// unchanged.
        /// </summary>
        public int? QuotaLimit
        {
            get
            {
                return User.CustomQuotaLimit;
            }
        }

        public override void ClearDisplay()
        {
            base.ClearDisplay();

            // Runs after the base has set IsFilled to false.
            DisplayText = string.Empty;
        }

        public override void FillDisplay()
        {
            base.FillDisplay();

            // e.g. "Ann" and "Lee" give "Ann Lee"; a null last name gives "Ann " with a trailing
            // space, since string.Format renders null as empty.
            DisplayText = string.Format("{0} {1}", this.FirstName, this.LastName);
        }

        public bool HasConflicts
        {
            get
            {
                return User.HasConflicts;
            }
        }
    }
}
