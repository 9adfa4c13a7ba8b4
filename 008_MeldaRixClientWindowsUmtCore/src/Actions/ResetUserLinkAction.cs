/*
 * Represents re-pointing a platform user at a different Active Directory object. The constructor
 * captures the user's id, the new AD guid and fixed display strings, and leaves the source and
 * change descriptions unset. ExecuteAsync passes the action to the service's reset-user-link
 * handler.
 */
using NullGuardEx;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using MeldaRix.Client.Windows.Umt.Core.Resources;
using System.Threading.Tasks;

namespace MeldaRix.Client.Windows.Umt.Core.Actions
{
    public class ResetUserLinkAction : UserManagementActionBase
    {
        public override UserManagementActionType Type { get; }
        public override bool IsUserAction { get; }
        public override bool IsGroupAction { get; }
        public override string SafeDescription { get; }
        public override string SafeName { get; }

        public string MeldaRixUserId { get; }
        public string NewActiveDirectoryGuid { get; }

        
        public ResetUserLinkAction(
            [CheckNull] IMeldaRixActiveDirectoryUser sfUser, 
            [CheckNull] string adGuid)
        {
            if (sfUser == null) { throw new System.ArgumentNullException("sfUser", "[NullGuardEx] sfUser is null."); }
            if (adGuid == null)  { throw new System.ArgumentNullException("adGuid", "[NullGuardEx] adGuid is null."); }
            this.Type = UserManagementActionType.ResetUserLink;
            this.IsUserAction = true;

            this.MeldaRixUserId = sfUser.UserId;
            this.NewActiveDirectoryGuid = adGuid;
            // The display name here is the user's PrimaryEmail rather than its SafeDescription,
            // captured once at construction.
            this.SafeName = sfUser.PrimaryEmail;
            this.SafeDescription = AppResources.ActionDescriptionPrefix_ResetUserLink + " [ " + sfUser.PrimaryEmail + " ]";
        }

        public override async Task ExecuteAsync()
        {
            await ActionService.ExecuteResetUserLinkActionAsync(this);
        }
    }
}
