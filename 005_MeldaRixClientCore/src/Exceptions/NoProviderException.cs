using System;

namespace MeldaRix.Client.Core.Exceptions
{
    /// <summary>
    /// Exception class for when a Provider is not found
    /// </summary>
    public class NoProviderException : MeldaRixException
    {
        /// <summary>Initializes a new instance of the NoProviderException class.</summary>
        /// <param name="uri">The uri for which no provider was found.</param>
        public NoProviderException(Uri uri) : base(string.Format("No provider was found for '{0}'", uri)) { }
    }
}
