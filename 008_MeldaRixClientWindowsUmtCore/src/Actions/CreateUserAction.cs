/*
 * Represents a pending user creation. The constructor snapshots the desired user's fields into
 * seven change lines in a fixed order, for display in ChangeDescriptions. ExecuteAsync forwards
 * the action to the action service's create-user handler, so ActionService must be set first.
 */
using System.Threading.Tasks;
using NullGuardEx;
using MeldaRix.Client.Windows.Umt.Core.Helpers;
using MeldaRix.Client.Windows.Umt.Core.Interfaces;
using MeldaRix.Client.Windows.Umt.Core.Resources;

namespace MeldaRix.Client.Windows.Umt.Core.Actions
{
    public class CreateUserAction : UserManagementActionBase
    {
        public CreateUserAction(
            [CheckNull]IMeldaRixActiveDirectoryUser desired)
        {
            if (desired == null) { throw new System.ArgumentNullException("desired", "[NullGuardEx] desired is null."); }

            this.IsUserAction =  true;
            this.DesiredUser = desired;

            this.ActionTypeDescription = AppResources.ActionDescriptionPrefix_CreateUser;
            this.SourceObjectDescription = desired.SourceObjectDescription;
            this.SourceRuleDescription = desired.SourceRuleDescription;

            // The values are concatenated as they are, so a null field such as Company appears as
            // "Company: [  ]".
            this.changeDescriptons.Add("Primary Email: [ " + desired.PrimaryEmail + " ]");
            this.changeDescriptons.Add("First Name: [ " + desired.FirstName + " ]");
            this.changeDescriptons.Add("Last Name: [ " + desired.LastName + " ]");
            this.changeDescriptons.Add("Company: [ " + desired.Company + " ]");
            this.changeDescriptons.Add("AD Guid: [ " + desired.ADGuid + " ]");
            // NotifyOnCreate is a bool?, which string.Format renders as True or False, and as an
            // empty slot when null.
            this.changeDescriptons.Add(string.Format("Notify on Creation: [ {0} ]", desired.NotifyOnCreate));
            // The policy text is whatever LoggingHelper.GetPoliciesListing produces for the user's
            // policy dictionary.
            this.changeDescriptons.Add("Policies: [ " + LoggingHelper.GetPoliciesListing(desired.Policies) + " ]");
        }

        public IMeldaRixActiveDirectoryUser DesiredUser { get; private set; }

        public override UserManagementActionType Type { get; }
        public override bool IsUserAction { get; }
        public override bool IsGroupAction { get; }

        public override string SafeDescription
        {
            get { return AppResources.ActionDescriptionPrefix_CreateUser + " [ " + this.DesiredUser.SafeDescription + " ]"; }
        }

        public override string SafeName
        {
            get { return this.DesiredUser.SafeDescription; }
        }

        public override async Task ExecuteAsync()
        {
            await this.ActionService.ExecuteCreateUserAction(this);
        }
    }
}
