using System;

namespace MeldaRix.Client.Core.Exceptions
{
    /// <summary>
    /// Exception class for the ItemUrl
    /// </summary>
    public class ItemUrlNullException : Exception
    {
        /// <summary>Initializes a new instance of the ItemUrlNullException class.</summary>
        public ItemUrlNullException() { }

        /// <summary>Initializes a new instance of the ItemUrlNullException class.</summary>
        /// <param name="message">The message that describes the error.</param>
        public ItemUrlNullException(string message) : base(message) { }

        /// <summary>Initializes a new instance of the ItemUrlNullException class.</summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        public ItemUrlNullException(string message, Exception innerException) : base(message, innerException) { }
    }
}
