using System.Collections.Generic;
using System.Linq;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using MeldaRix.Lorroro;

namespace MeldaRix.Client.Windows.Umt.Ui.DisplayItems
{
    /// <summary>
    /// Class that provides a display wrapper for a <see cref="MeldaRixUser"/>.
    /// </summary>
    public sealed class DisplaySfadiUser : DisplayItem
    {
        /// <summary>
        /// Wrapped MeldaRix user.
        /// </summary>
        public IMeldaRixActiveDirectoryUser User { get; }

        /// <summary>
        /// Creates a new display wrapper for a MeldaRixUser.
        /// </summary>
        /// <param name="user">MeldaRixUser to wrap.</param>
        public DisplaySfadiUser(IMeldaRixActiveDirectoryUser user)
        {
            this.User = user;
            // DisplayText is built at construction from the names at that moment.
            this.FillDisplay();
        }

        /// <summary>
        /// Returns true if the MeldaRix user is disabled.
        /// </summary>
        public bool? IsDisabled
        {
            get { return this.User.IsDisabled; }
        }

        /// <summary>
        /// Primary email address of the MeldaRix user.
        /// </summary>
        public string PrimaryEmail
        {
            get { return this.User.PrimaryEmail; }
        }

        /// <summary>
        /// Last name of the MeldaRix user.
        /// </summary>
        public string LastName
        {
            get { return this.User.LastName; }
        }

        /// <summary>
        /// First name of the MeldaRix user.
        /// </summary>
        public string FirstName
        {
            get { return this.User.FirstName; }
        }

        /// <summary>
        /// ADGuid of the underlying wrapped MeldaRix user.
        /// </summary>
        public string ADGuid
        {
            get { return this.User.ADGuid; }
        }

        /// <summary>
        /// Company of the underlying wrapped MeldaRix user.
        /// </summary>
        public string Company
        {
            get { return this.User.Company; }
        }

        /// <summary>
        /// Gets a collection of <see cref="DisplayPolicy"/> instances.
        /// </summary>
        public List<DisplayPolicy> UserPolicies => new List<DisplayPolicy>(User.Policies.Select(kvp => new DisplayPolicy(kvp)));

        /// <summary>
        /// Clears display, typically the DisplayText is the only thing of interest to clear.
        /// </summary>
        public override void ClearDisplay()
        {
            base.ClearDisplay();
            // Clears the text that FillDisplay set, so a cleared row shows nothing.
            this.DisplayText = string.Empty;
        }

        /// <summary>
        /// Fills display.
        /// </summary>
        public override void FillDisplay()
        {
            base.FillDisplay();
            // A missing name part leaves a stray space. For example, a first name "Ann" with a
            // null last name gives "Ann ".
            this.DisplayText = this.FirstName + @" " + this.LastName;
        }
    }
}
