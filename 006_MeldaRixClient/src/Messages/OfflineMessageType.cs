using System;

namespace MeldaRix.Client.Messages
{
	/// <summary>
	/// Type of message the app service notification will handle
	/// </summary>
	public enum OfflineMessageType
	{
		/// <summary>
		/// Notifies the user the app is currently offline and must be online to do the requested action
		/// </summary>
		RequiredToBeOnline,

		/// <summary>
		/// Notifies the user the app has lost connection and needs to be online to do the requested action.
		/// </summary>
		ConnectionLost,

		/// <summary>
		/// Notifies the user just to let them know the application has lost connection to the server.
		/// </summary>
		NotifyUser,

		ReadOnlyFile
	}
}
