/*
 * Represents a pending group creation. The constructor copies the desired group's source
 * descriptions into the base properties and records one change line listing the member emails.
 * ExecuteAsync then passes the action to ActionService, which must be assigned before execution.
 */
using System.Threading.Tasks;
using NullGuardEx;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using MeldaRix.Client.Windows.Umt.Core.Resources;

namespace MeldaRix.Client.Windows.Umt.Core.Actions
{
    public class CreateGroupAction : UserManagementActionBase
    {
        public CreateGroupAction(
            [CheckNull]IMeldaRixActiveDirectoryGroup desired)
        {
            if (desired == null) { throw new System.ArgumentNullException("desired", "[NullGuardEx] desired is null."); }
            this.Type = UserManagementActionType.CreateGroup;
            this.IsGroupAction = true;

            this.DesiredGroup = desired;

            this.ActionTypeDescription = AppResources.ActionDescriptionPrefix_CreateGroup;
            this.SourceObjectDescription = desired.SourceObjectDescription;
            this.SourceRuleDescription = desired.SourceRuleDescription;


            // Emails are joined with ", ", so a@x and b@y produce "Members: [ a@x, b@y ]". An
            // empty member list produces "[  ]" with two spaces.
            var members = string.Join(", ", desired.MemberEmails).TrimEnd(',');
            this.changeDescriptons.Add(AppResources.Members + ": [ " + members + " ]");
        }

        public IMeldaRixActiveDirectoryGroup DesiredGroup { get; private set; }

        public override UserManagementActionType Type { get; }
        public override bool IsUserAction { get; }
        public override bool IsGroupAction { get; }

        public override string SafeDescription
        {
            // Rebuilt on every read from the group object's current SafeDescription, so it follows
            // later edits to that object.
            get { return AppResources.ActionDescriptionPrefix_CreateGroup + " [ " + this.DesiredGroup.SafeDescription + " ]"; }
        }

        public override string SafeName
        {
            get { return this.DesiredGroup.SafeDescription; }
        }

        public override async Task ExecuteAsync()
        {
             await this.ActionService.ExecuteCreateGroupAction(this);
        }
    }
}
