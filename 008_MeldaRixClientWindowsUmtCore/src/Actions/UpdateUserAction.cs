/*
 * Represents updating an existing user from a computed delta. The constructor turns each changed
 * field into a "Now/Was" change line. It may also rewrite ActionTypeDescription when the disabled
 * state changes or a client promotion is flagged. SafeDescription reads that possibly rewritten
 * prefix, so the list shown to users reflects the strongest change.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using NullGuardEx;
using MeldaRix.Client.Windows.Umt.Core.Helpers;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using MeldaRix.Client.Windows.Umt.Core.Resources;

namespace MeldaRix.Client.Windows.Umt.Core.Actions
{
    public class UpdateUserAction : UserManagementActionBase
    {
        public UpdateUserAction(
            [CheckNull]IMeldaRixActiveDirectoryUser desired,
            [CheckNull]SfadiUserDelta changes)
        {
            if (desired == null) { throw new System.ArgumentNullException("desired", "[NullGuardEx] desired is null."); }
            if (changes == null) { throw new System.ArgumentNullException("changes", "[NullGuardEx] changes is null."); }
            this.Type = UserManagementActionType.UpdateUser;
            this.IsUserAction =  true;

            this.DesiredUser = desired;
            this.SourceObjectDescription = desired.SourceObjectDescription;
            this.SourceRuleDescription = desired.SourceRuleDescription;

            this.ActionTypeDescription = AppResources.ActionDescriptionPrefix_UpdateUser;
            this.Changes = changes;

            // The individual flags are consulted only when HasChanges is true, and their lines are
            // appended in the order below.
            if (changes.HasChanges)
            {
                if (changes.PrimaryEmailChanged)
                    this.changeDescriptons.Add(AppResources.ChangeDescription_PrimaryEmailChanged + ": [ Now: " + desired.PrimaryEmail + ", Was: " + changes.OldPrimaryEmail + " ]");
                if (changes.FirstNameChanged)
                    this.changeDescriptons.Add(AppResources.ChangeDescription_FirstNameChanged + ": [ Now: " + desired.FirstName + ", Was: " + changes.OldFirstName + " ]");
                if (changes.LastNameChanged)
                    this.changeDescriptons.Add(AppResources.ChangeDescription_LastNameChanged + ": [ Now: " + desired.LastName + ", Was: " + changes.OldLastName + " ]");
                if (changes.DisabledChanged)
                {
                    // IsDisabled is a bool?, so a null value prints as "[ Now:  ]".
                    this.changeDescriptons.Add(AppResources.ChangeDescription_DisabledChanged + $": [ Now: {desired.IsDisabled} ]");
                    // A null IsDisabled counts as enabled through GetValueOrDefault. A disabled
                    // user gets "DisableUser prefix | UpdateUser prefix"; otherwise the EnableUser
                    // prefix is used.
                    this.ActionTypeDescription = this.DesiredUser.IsDisabled.GetValueOrDefault() 
                        ? AppResources.ActionDescriptionPrefix_DisableUser + " | " + AppResources.ActionDescriptionPrefix_UpdateUser
                        : AppResources.ActionDescriptionPrefix_EnableUser + " | " + AppResources.ActionDescriptionPrefix_UpdateUser;
                }
                if (changes.LinkExisting)
                    this.changeDescriptons.Add(AppResources.ChangeDescription_LinkExisting + ": [ Now AD Guid: " + desired.ADGuid + " ]");
                if (changes.PromoteClient)
                {
                    // PromoteClient is checked after DisabledChanged, so when both are set the
                    // promote prefix replaces the disable/enable one. The ?? keeps both strings
                    // non-null if the resource lookup returns null.
                    this.changeDescriptons.Add((AppResources.ChangeDescription_Promote ?? ""));
                    this.ActionTypeDescription = (AppResources.ActionDescriptionPrefix_PromoteClient ?? "");
                }
                if (changes.PoliciesChanged)
                    this.changeDescriptons.Add(AppResources.ChangeDescription_PoliciesChanged + ": [ " + LoggingHelper.GetPoliciesListing(desired.Policies) + " ]");
            }
        }

        public IMeldaRixActiveDirectoryUser DesiredUser { get; private set; }
        public SfadiUserDelta Changes { get; private set; }

        public override UserManagementActionType Type { get; }
        public override bool IsUserAction { get; }
        public override bool IsGroupAction { get { return false; } }

        public override string SafeDescription
        {
            // This uses ActionTypeDescription rather than a fixed resource, so the combined
            // disable/enable or promote prefix chosen in the constructor appears here.
            get { return ActionTypeDescription + " [ " + this.DesiredUser.SafeDescription + " ]"; }
        }

        public override string SafeName
        {
            get { return this.DesiredUser.SafeDescription; }
        }

        public override async Task ExecuteAsync()
        {
            await this.ActionService.ExecuteUpdateUserAction(this);
        }
    }
}
