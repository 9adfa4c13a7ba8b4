namespace MeldaRix.Client.Messages
{
	/// <summary>
	/// Sent on logout; UserDeleted tells whether the user was also deleted.
	/// </summary>
	public class UserLoggedOutMessage
	{
		/// <summary>
		/// When true, the user was deleted.
		/// </summary>
		public readonly bool UserDeleted;

		public UserLoggedOutMessage(bool userDeleted)
		{
			this.UserDeleted = userDeleted;
		}
	}
}
