using System;
using System.Security;

namespace MeldaRix.Client.Windows.AD
{
    /// <summary>
    /// Domain credential provider interface.
    /// </summary>
    public interface IDomainCredentialProvider : IDisposable
    {
        /// <summary>
        /// Gets the current domain name.
        /// </summary>
        String DomainName { get; }

        /// <summary>
        /// Gets the Username.
        /// </summary>
        String UserName { get; }

        /// <summary>
        /// Gets the password.
        /// </summary>
        SecureString Password { get; }

        /// <summary>
        /// Gets the password.
        /// </summary>
        String GetInsecurePassword();

        /// <summary>
        /// Gets a value indicating if a domain user name and password should be used.
        /// Returns false if no domain should be specified and credentials should not be authenticated.
        /// </summary>
        Boolean UsePassThrough { get; }
    }
}
