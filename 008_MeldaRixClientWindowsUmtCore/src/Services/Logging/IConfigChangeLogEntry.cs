namespace MeldaRix.Client.Windows.Umt.Core.Services.Logging
{
	/// <summary>
	/// An entry representing a config change (e.g. a save of UMT Config settings)
	/// </summary>
	public interface IConfigChangeLogEntry : ILogEntry
	{
		/// <summary>
		/// A one-line summary for lists; DetailMessage holds the full text.
		/// </summary>
		string ShortMessage { get; }

		string DetailMessage { get; }
	}
}
