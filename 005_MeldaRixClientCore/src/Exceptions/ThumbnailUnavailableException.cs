using System;

namespace MeldaRix.Client.Core.Exceptions
{
    /// <summary>
    /// Exception class for ThumbnailUnavailableException
    /// </summary>
    public class ThumbnailUnavailableException : MeldaRixException
    {
        /// <summary>Initializes a new instance of the ThumbnailUnavailableException class.</summary>
        public ThumbnailUnavailableException() : base("A thumbnail is not available for this item") { }

        /// <summary>Initializes a new instance of the ThumbnailUnavailableException class.</summary>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        public ThumbnailUnavailableException(Exception innerException) : base("A thumbnail is not available for this item", innerException) { }
    }
}
