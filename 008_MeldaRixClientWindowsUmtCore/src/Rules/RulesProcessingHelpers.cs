/*
 * Builds new rules from AD objects selected for syncing: a users rule for a group or
 * organisational unit, and a group rule for a group. Each rule is stamped with the current user's
 * account ID and a generated name and is allowed both to create and to update.
 */
using MeldaRix.Lorroro;
using IMeldaRixDataProvider = MeldaRix.Client.Windows.Umt.Core.Services.IMeldaRixDataProvider;
using MeldaRix.Client.Windows.Umt.Core.Helpers;
using MeldaRix.Client.Windows.Umt.Core.Services;

namespace MeldaRix.Client.Windows.Umt.Core.Rules
{
    public static class RulesProcessingHelpers
    {
        #region Public Methods

        /// <summary>
        /// Returns null when obj is neither a Group nor an OrganizationalUnit.
        /// </summary>
        public static IUsersRule CreateUserRuleForObject(this ICanHaveUsers obj, IMeldaRixDataProvider sfprovider, MeldaRixUserOptions options, int processingOrder)
        {
            IUsersRule newrule = null;
            
            // Group is tested first, so an object that is both types is turned into a Group rule.
            if (obj is Group)
            {
                var mygroup = obj as Group;
                // Example: a group named "Sales" yields "Sales Group - Sync Users". Each
                // initializer assignment goes through the rule's setters, which raise a change
                // event and revalidate.
                newrule = new UsersRule<Group>(CurrentUserInfo.AccountId, mygroup, RuleSourceObjectState.OK)
                {
                    Name = mygroup.DisplayName + " Group - Sync Users",
                    ProcessingOrder = processingOrder,
                    CanCreate = true,
                    CanUpdate = true,
                    UserOptions = options,
                };
            }
            else if (obj is OrganizationalUnit)
            {
                var myou = obj as OrganizationalUnit;
                newrule = new UsersRule<OrganizationalUnit>(CurrentUserInfo.AccountId, myou, RuleSourceObjectState.OK)
                {
                    Name = myou.DisplayName + " OU - Sync Users",
                    ProcessingOrder = processingOrder,
                    CanCreate = true,
                    CanUpdate = true,
                    UserOptions = options,
                };
            }

            return newrule;
        }

        /// <summary>
        /// A null group yields a null rule instead of throwing.
        /// </summary>
        public static IGroupRule CreateGroupRuleForObject(this Group obj, IMeldaRixDataProvider sfprovider)
        {
            IGroupRule newrule = null;
            if (obj != null)
            {
                // No processing order is set here, matching the null order GroupRule writes into
                // its DTO.
                newrule = new GroupRule<Group>(obj, CurrentUserInfo.AccountId, RuleSourceObjectState.OK)
                {
                    Name = obj.DisplayName + " - Sync Group",
                    CanCreate = true,
                    CanUpdate = true,
                };
            }
            return newrule;
        }

        #endregion
    }
}
