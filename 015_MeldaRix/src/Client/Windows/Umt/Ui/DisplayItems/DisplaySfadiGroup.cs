using System.Collections.ObjectModel;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using MeldaRix.Lorroro;

namespace MeldaRix.Client.Windows.Umt.Ui.DisplayItems
{
    /// <summary>
    /// Class that provides a display wrapper for a <see cref="Group"/>.
    /// </summary>
    public sealed class DisplaySfadiGroup : DisplayItem
    {
        public IMeldaRixActiveDirectoryGroup Group { get; }

        /// <summary>
        /// Creates a new display wrapper for a Group.
        /// </summary>
        /// <param name="group">Group to wrap.</param>
        public DisplaySfadiGroup(IMeldaRixActiveDirectoryGroup group)
        {
            this.Group = group;
            // Fill runs in the constructor, so MemberEmails is set before any ClearDisplay call.
            this.FillDisplay();
        }

        /// <summary>
        /// Typically the team or group name.
        /// </summary>
        public override string DisplayText
        {
            get { return this.Group.Name; }
        }

        /// <summary>
        /// Shortcut to the underlying group name.
        /// </summary>
        public string Name
        {
            get { return Group.Name; }
        }

        /// <summary>
        /// Shortcut to the underlying group ADGUID.
        /// </summary>
        public string ADGuid
        {
            get { return this.Group.ADGuid; }
        }

        /// <summary>
        /// Gets the number of full users that are assigned to this group
        /// </summary>
        public int MemberCount { get; private set; }

        /// <summary>
        /// This is a snapshot copied at fill time, so later changes to the group's emails are not
        /// reflected until the next FillDisplay.
        /// </summary>
        public ObservableCollection<string> MemberEmails { get; private set; }

        public override void ClearDisplay()
        {
            base.ClearDisplay();
            // Only the emails are cleared here. MemberCount keeps its last value.
            this.MemberEmails.Clear();
        }

        public override void FillDisplay()
        {
            base.FillDisplay();
            this.MemberEmails = new ObservableCollection<string>(Group.MemberEmails);
            // Counts member ids, not emails, so it can differ from MemberEmails.Count.
            this.MemberCount = this.Group.MeldaRixMemberIds.Count;
        }
    }
}
