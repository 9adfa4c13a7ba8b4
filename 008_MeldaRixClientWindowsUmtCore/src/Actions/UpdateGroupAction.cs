using System.Threading.Tasks;
using NullGuardEx;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using MeldaRix.Client.Windows.Umt.Core.Resources;

namespace MeldaRix.Client.Windows.Umt.Core.Actions
{
    public class UpdateGroupAction : UserManagementActionBase
    {
        public UpdateGroupAction(
            [CheckNull]IMeldaRixActiveDirectoryGroup desired,
            [CheckNull]SfadiGroupDelta changes)
        {
            if (desired == null) { throw new System.ArgumentNullException("desired", "[NullGuardEx] desired is null."); }
            if (changes == null) { throw new System.ArgumentNullException("changes", "[NullGuardEx] changes is null."); }
            this.Type = UserManagementActionType.UpdateGroup;
            this.IsGroupAction = true;

            this.DesiredGroup = desired;
            this.Changes = changes;

            this.ActionTypeDescription = AppResources.ActionDescriptionPrefix_UpdateGroup;
            this.SourceObjectDescription = desired.SourceObjectDescription;
            this.SourceRuleDescription = desired.SourceRuleDescription;

            // When HasChanges is false no change lines are added, even if individual flags on the
            // delta are set.
            if (changes.HasChanges)
            {
                if (changes.NameChanged)
                    this.changeDescriptons.Add(AppResources.ChangeDescription_NameChanged + ": [ Now: " + desired.Name + " ]");
                if (changes.MembersAdded)
                {
                    // For example, AddMemberEmails of a@x and b@y becomes "a@x, b@y" inside the
                    // AddMembers label.
                    var befores = string.Join(", ", changes.AddMemberEmails).TrimEnd(',',' ');
                    this.changeDescriptons.Add(AppResources.ChangeDescription_AddMembers + ": [ " + befores + " ]");
                }
                // Removed members are listed under their own RemoveMembers label.
                if (changes.MembersRemoved)
                {
                    var befores = string.Join(", ", changes.RemoveMemberEmails).TrimEnd(',');
                    this.changeDescriptons.Add(AppResources.ChangeDescription_RemoveMembers + ": [ " + befores + " ]");
                }
            }
        }

        public IMeldaRixActiveDirectoryGroup DesiredGroup { get; private set; }
        public SfadiGroupDelta Changes { get; private set; }

        public override UserManagementActionType Type { get; }
        /// <summary>
        /// IsUserAction is fixed to false by its getter, while IsGroupAction is the auto-property
        /// set in the constructor.
        /// </summary>
        public override bool IsUserAction { get { return false; } }
        public override bool IsGroupAction { get; }

        public override string SafeDescription
        {
            get { return AppResources.ActionDescriptionPrefix_UpdateGroup + " [ " + this.DesiredGroup.SafeDescription + " ]"; }
        }

        public override string SafeName
        {
            get { return DesiredGroup.SafeDescription; }
        }

        public override async Task ExecuteAsync()
        {
            await this.ActionService.ExecuteUpdateGroupAction(this);
        }
    }
}
