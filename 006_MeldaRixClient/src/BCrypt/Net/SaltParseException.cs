using System;

namespace BCrypt.Net
{
	/// <summary>
	/// Thrown when the supplied salt is outside of the normal range
	/// or cannot be parsed correctly.
	/// </summary>
	public class SaltParseException : Exception
	{
		/// <summary>
		/// Throws basic <see cref="SaltParseException"/>
		/// </summary>
		public SaltParseException ()
		{
		}

		/// <summary>
		/// Throws <see cref="SaltParseException"/> with message
		/// <paramref name="message"/>
		/// </summary>
		/// <param name="message"></param>
		public SaltParseException (string message)
		: base (message)
		{
		}

		/// <summary>
		/// Throws <see cref="SaltParseException"/> with message
		/// <paramref name="message"/> and <see cref="Exception"/>
		/// <paramref name="innerException"/>
		/// </summary>
		/// <param name="message">Throw message</param>
		/// <param name="innerException">Exception to wrap</param>
		public SaltParseException (string message, Exception innerException)
		: base (message, innerException)
		{
		}
	}
}
