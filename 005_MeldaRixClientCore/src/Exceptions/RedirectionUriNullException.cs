using System;

namespace MeldaRix.Client.Core.Exceptions
{
    /// <summary>
    /// Exception class for the CreateSymbolicLink object where redirection.uri is null.
    /// </summary>
    public class RedirectionUriNullException : MeldaRixException
    {
        /// <summary>Initializes a new instance of the RedirectionUriNullException class.</summary>
        public RedirectionUriNullException() : base("Redirection.Uri was null.")  {}

        /// <summary>Initializes a new instance of the RedirectionUriNullException class.</summary>
        /// <param name="message">The message that describes the error.</param>
        public RedirectionUriNullException(string message) : base(message)  {}

        /// <summary>Initializes a new instance of the RedirectionUriNullException class.</summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        public RedirectionUriNullException(string message, Exception innerException) : base(message, innerException) {}
    }
}
