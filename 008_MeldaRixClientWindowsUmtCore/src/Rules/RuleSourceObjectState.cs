/*
 * Source-object states for a rule; OK is first, hence the default.
 */
namespace MeldaRix.Client.Windows.Umt.Core.Rules
{
	public enum RuleSourceObjectState
	{
		OK,
		NotSet,
		NotFound,
		InvalidType,
		Error
	}
}
