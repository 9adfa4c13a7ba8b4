/*
 * Represents disabling an existing user. Unlike the create and update actions it records no change
 * lines, so ChangeDescriptions stays empty. The constructor sets only the type, the user flag and
 * the source descriptions, and ExecuteAsync hands the action to the service's disable handler.
 */
using System.Threading.Tasks;
using NullGuardEx;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using MeldaRix.Client.Windows.Umt.Core.Resources;

namespace MeldaRix.Client.Windows.Umt.Core.Actions
{
    public class DisableUserAction : UserManagementActionBase
    {
        public DisableUserAction(
            [CheckNull]IMeldaRixActiveDirectoryUser desired)
        {
            if (desired == null) { throw new System.ArgumentNullException("desired", "[NullGuardEx] desired is null."); }
            this.Type = UserManagementActionType.DisableUser;
            this.IsUserAction =  true;
            this.DesiredUser = desired;

            this.ActionTypeDescription = AppResources.ActionDescriptionPrefix_DisableUser;
            this.SourceObjectDescription = desired.SourceObjectDescription;
            this.SourceRuleDescription = desired.SourceRuleDescription;
        }

        public IMeldaRixActiveDirectoryUser DesiredUser { get; private set; }

        public override UserManagementActionType Type { get; }
        public override bool IsUserAction { get; }
        public override bool IsGroupAction { get; }

        public override string SafeDescription
        {
            // For example, a user whose SafeDescription is "jo@x" yields the DisableUser prefix
            // resource followed by " [ jo@x ]".
            get { return AppResources.ActionDescriptionPrefix_DisableUser + " [ " + DesiredUser.SafeDescription + " ]"; }
        }

        public override string SafeName
        {
            get { return DesiredUser.SafeDescription; }
        }

        public override async Task ExecuteAsync()
        {
            await this.ActionService.ExecuteDisableUserAction(this);
        }
    }
}
