using System;

namespace MeldaRix.Client.Windows.Umt.Core.Exceptions
{
    /// <summary>
    /// Exception to be throw when an error occures during registry access
    /// </summary>
    public class RegistryConfigurationException : Exception
    {
        /// <summary>
        /// A null message becomes an empty string, matching the other tool exceptions.
        /// </summary>
        public RegistryConfigurationException(string message)
            : base(message ?? "")
        {
        }

        public RegistryConfigurationException(string message, Exception innerException)
            : base(message ?? "", innerException)
        {
        }
    }
}
