using System;

namespace MeldaRix.Client.Core.Exceptions
{
    /// <summary>
    /// Base class for MeldaRixExceptions
    /// </summary>
    public class MeldaRixException : Exception
    {
        /// <summary>Initializes a new instance of the MeldaRixException class.</summary>
        public MeldaRixException() : base("A MeldaRix exception has occurred")  {}

        /// <summary>Initializes a new instance of the MeldaRixException class.</summary>
        /// <param name="message">The message that describes the error.</param>
        public MeldaRixException(string message) : base(message)  {}

        /// <summary>Initializes a new instance of the MeldaRixException class.</summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        public MeldaRixException(string message, Exception innerException) : base(message, innerException) {}
    }
}
