using System;
using MeldaRix.Client.Core.Extensions;

namespace MeldaRix.Client.Core.Exceptions
{
    /// <summary>
    /// Wraps an exception with the messageForUser
    /// </summary>
    public class UserDisplayableException : MeldaRixException
    {
        /// <summary>
        /// Wraps an exception with the messageForUser
        /// </summary>
        /// <param name="messageForUser">The message intended for the consumer.</param>
        /// <param name="innerException">The exception thrown when loading.</param>
        public UserDisplayableException(string messageForUser, Exception innerException = null) 
            : base(messageForUser, innerException)
        { 
            
        }
    }
}
