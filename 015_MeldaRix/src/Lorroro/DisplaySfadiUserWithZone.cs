/*
 * Editable view of an SfadiUser that also tracks a pending change of default zone. FillDisplay
 * copies the user's email and names into local fields and looks up the current zone through
 * DisplayItemCache. Edits to those copies raise notifications but stay local, while setting
 * DefaultZone writes the zone ID back to the user. NewZoneId and DefaultZone both call
 * RefreshIsZoneChanging, which compares the pending ID with the user's current one to set
 * CanChangeZone and IsZoneChanging.
 */
using System;

namespace MeldaRix.Lorroro
{
    public sealed class DisplaySfadiUserWithZone :
        DisplayItem
    {
        private string _primaryEmail;
        private string _lastName;
        private string _firstName;
        private DisplayZone _dzone;
        private string _newZoneId;
        private bool _canChangeZone;
        private bool _isZoneChanging;

        public DisplaySfadiUserWithZone(SfadiUser user)
        {
            User = user;
            // User is assigned first because FillDisplay reads from it.
            FillDisplay();
        }

        public SfadiUser User { get; private set; }

        public string PrimaryEmail
        {
            get
            {
                return _primaryEmail;
            }
            // Changes only this copy, not User.PrimaryEmail; the same holds for LastName and
            // FirstName, and the next FillDisplay overwrites any such edit.
            set
            {
                _primaryEmail = value;
                OnPropertyChanged("PrimaryEmail");
            }
        }

        public string LastName
        {
            get
            {
                return _lastName;
            }
            set
            {
                _lastName = value;
                OnPropertyChanged("LastName");
            }
        }

        public string FirstName
        {
            get
            {
                return _firstName;
            }
            set
            {
                _firstName = value;
                OnPropertyChanged("FirstName");
            }
        }

        public DisplayZone DefaultZone
        {
            get
            {
                return _dzone;
            }
            set
            {
                _dzone = value;
                // The value must not be null, since its ID is read here. The ID is written to the
                // user before the refresh, so the comparison uses the new zone.
                User.DefaultZoneId = _dzone.ID;

                OnPropertyChanged("DefaultZone");

                RefreshIsZoneChanging();
            }
        }

        public override void ClearDisplay()
        {
            // Does not call the base, so it resets IsFilled itself and also clears HasError.
            this.IsFilled = false;
            this.DisplayText = string.Empty;
            this.HasError = false;
        }

        public override void FillDisplay()
        {
            base.FillDisplay();

            this.PrimaryEmail = this.User.PrimaryEmail;
            this.LastName = this.User.LastName;
            this.FirstName = this.User.FirstName;

            // Assigned to the field rather than the property: reloading the zone neither writes
            // back to the user nor raises DefaultZone nor refreshes the zone flags.
            _dzone = DisplayItemCache.GetZone(this.User.DefaultZoneId);

            DisplayText = string.Format("{0} {1}", this.FirstName, this.LastName);
        }

        public string NewZoneId
        {
            get
            {
                return _newZoneId;
            }
            set
            {
                _newZoneId = value;
                OnPropertyChanged("NewZoneId");

                RefreshIsZoneChanging();
            }
        }

        public void RefreshIsZoneChanging()
        {
            // e.g. NewZoneId "zone-b" against DefaultZoneId "ZONE-B" gives false because case is
            // ignored, "zone-b" against "zone-a" gives true, and a null NewZoneId gives false.
            CanChangeZone = NewZoneId != null && NewZoneId.Equals(this.User.DefaultZoneId, StringComparison.OrdinalIgnoreCase) == false;
            // IsZoneChanging is reset to match CanChangeZone on every refresh, although its public
            // setter can change it in between.
            IsZoneChanging = CanChangeZone;
        }

        public bool CanChangeZone
        {
            get
            {
                return _canChangeZone;
            }
            private set
            {
                _canChangeZone = value;
                OnPropertyChanged("CanChangeZone");
            }
        }

        public bool IsZoneChanging
        {
            get
            {
                return _isZoneChanging;
            }
            set
            {
                _isZoneChanging = value;
                OnPropertyChanged("IsZoneChanging");
            }
        }
    }
}
