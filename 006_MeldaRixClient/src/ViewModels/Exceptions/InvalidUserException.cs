/*
 * Defines an exception that always carries the text "Invalid User".
 */
using MeldaRix.Client.Core.Exceptions;

namespace MeldaRix.Client.ViewModels.Exceptions
{
	public class InvalidUserException : MeldaRixException
	{
		public InvalidUserException() : base("Invalid User")
		{
		}
	}
}
