using System;

namespace MeldaRix.Client.Core.Exceptions
{
    /// <summary>
    /// Exception class for when the ItemType can not be resolved
    /// </summary>
    public class InvalidItemTypeException : MeldaRixException
    {
        /// <summary>Initializes a new instance of the InvalidItemTypeException class.</summary>
        public InvalidItemTypeException() : base("ItemType could not be resolved to a type") { }

        /// <summary>Initializes a new instance of the InvalidItemTypeException class.</summary>
        /// <param name="message">The message that describes the error.</param>
        public InvalidItemTypeException(string message) : base(message) { }

        /// <summary>Initializes a new instance of the InvalidItemTypeException class.</summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        public InvalidItemTypeException(string message, Exception innerException) : base(message, innerException) { }
    }
}
