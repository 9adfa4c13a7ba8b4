/*
 * Represents re-pointing a platform group at a different Active Directory object. The group's id,
 * the new AD guid and both display strings are captured once in the constructor, so nothing is
 * recomputed on read. No action type, source or change descriptions are set.
 */
using NullGuardEx;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using MeldaRix.Client.Windows.Umt.Core.Resources;
using System.Threading.Tasks;

namespace MeldaRix.Client.Windows.Umt.Core.Actions
{
    public class ResetGroupLinkAction : UserManagementActionBase
    {
        public override UserManagementActionType Type { get; }
        public override bool IsUserAction { get; }
        public override bool IsGroupAction { get; }
        public override string SafeDescription { get; }
        public override string SafeName { get; }

        public string MeldaRixGroupId { get; }
        public string NewActiveDirectoryGuid { get; }


        public ResetGroupLinkAction(
            [CheckNull] IMeldaRixActiveDirectoryGroup sfGroup,
            [CheckNull] string adGuid)
        {
            if (sfGroup == null) { throw new System.ArgumentNullException("sfGroup", "[NullGuardEx] sfGroup is null."); }
            if (adGuid == null)  { throw new System.ArgumentNullException("adGuid", "[NullGuardEx] adGuid is null."); }
            this.Type = UserManagementActionType.ResetUserLink;
            this.IsGroupAction = true;

            // Only the id and guid strings are kept, not the group object, so later edits to the
            // group do not change what ExecuteResetGroupLinkActionAsync receives.
            this.MeldaRixGroupId = sfGroup.GroupId;
            this.NewActiveDirectoryGuid = adGuid;
            this.SafeName = sfGroup.SafeDescription;
            this.SafeDescription = AppResources.ActionDescriptionPrefix_ResetUserLink + " [ " + sfGroup.SafeDescription + " ]";
        }

        public override async Task ExecuteAsync()
        {
            await ActionService.ExecuteResetGroupLinkActionAsync(this);
        }
    }
}
