using MeldaRix.Client.Windows.Umt.Core.Interfaces;

namespace MeldaRix.Client.Windows.Umt.Core.Services.Logging
{
	/// <summary>
	/// An entry representing a MeldaRix Action (e.g. CreateUserAction)
	/// </summary>
	public interface IMeldaRixActionLogEntry : ILogEntry
	{
		string ShortDescription { get; }

		string DetailedDescription { get; }

		/// <summary>
		/// The action this entry describes, so the log can show it beside the descriptions.
		/// </summary>
		IUserManagementAction Action { get; }
	}
}
