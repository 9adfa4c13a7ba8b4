namespace MeldaRix.Client.Windows.Umt.Core.Services.Logging
{
	/// <summary>
	/// The types of change that can be made to a config in Meldarix (Stored in UMT Config).
	/// </summary>
	public enum RuleChangeType
	{
		/// <summary>
		/// The kind of edit made to a rule, recorded when a config change is logged.
		/// </summary>
		Add,
		Delete,
		Update
	}
}
