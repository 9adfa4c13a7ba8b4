/*
 * Carries the user whose account is being removed to message recipients.
 */
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Messages
{
	public class AccountRemovedMessage
	{
		/// <summary>The user being removed.</summary>
		public readonly User User;

		public AccountRemovedMessage(User user)
		{
			this.User = user;
		}
	}
}
