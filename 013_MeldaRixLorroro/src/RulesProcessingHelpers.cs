namespace MeldaRix.Lorroro
{
	public static class RulesProcessingHelpers
	{
		/// <summary>
		/// Attempts to create a simple UsersRule object around the object provided.
		/// </summary>
		/// <param name="obj">The object to process.</param>
		/// <param name="options">Default Syncronization Option flags to apply to any
		/// users created in MeldaRix related to this rule.</param>
		/// <returns>A new UsersRule or Null if the function cannot 
		/// create a rule for the given item.</returns>
		public static IUsersRule CreateUserRuleForObject(this ICanHaveUsers obj, IMeldaRixDataProvider sfprovider, MeldaRixUserOptions options)
		{
			IUsersRule rule = null;
			if (obj is Group)
			{
				Group ogroup = (obj as Group);
				rule = new UsersRule<Group>(sfprovider.AccountInfo.AccountID, ogroup, RuleSourceObjectState.OK)
				{
					Name = string.Format("{0} Group - Sync Users", ogroup.DisplayName),
					CanCreate = true,
					CanUpdate = true,
					UserOptions = options
				};
			}
			else if (obj is OrganizationalUnit)
			{
				OrganizationalUnit ou = (obj as OrganizationalUnit);
				rule = new UsersRule<OrganizationalUnit>(sfprovider.AccountInfo.AccountID, ou, RuleSourceObjectState.OK)
				{
					Name = string.Format("{0} OU - Sync Users", ou.DisplayName),
					CanCreate = true,
					CanUpdate = true,
					UserOptions = options
				};
			}
			return rule;
		}

		/// <summary>
		/// Attempts to create a simple GroupRule object around a Group.
		/// </summary>
		/// <param name="obj">The Group from which to derive the rule.</param>
		/// <returns>A new GroupRule or Null if the function cannot 
		/// create a rule for the given item.</returns>
		public static IGroupRule CreateGroupRuleForObject(this Group obj, IMeldaRixDataProvider sfprovider)
		{
			IGroupRule rule = null;
			Group group = obj;
			if (group != null)
			{
				rule = new GroupRule<Group>(obj, sfprovider.AccountInfo.AccountID, RuleSourceObjectState.OK)
				{
					Name = string.Format("{0} - Sync Group", group.DisplayName),
					CanCreate = true,
					CanUpdate = true
				};
			}
			return rule;
		}
	}
}
