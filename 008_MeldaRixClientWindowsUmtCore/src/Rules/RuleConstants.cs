/*
 * String keys telling user rules from group rules, and group sources from OU sources.
 */
namespace MeldaRix.Client.Windows.Umt.Core.Rules
{
	public static class RuleConstants
	{
		public const string UserRule = "userrule";
		public const string GroupRule = "grouprule";

		public const string GroupSource = "group";
		public const string OUSource = "ou";
	}
}
