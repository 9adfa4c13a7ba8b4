using System;
using System.Security;


namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Abstract which allows decoupling of login code from the credentials to perform the login
    /// </summary>
    public interface IDomainCredentialProvider : IDisposable
    {
        string DomainName { get; }
        string UserName { get; }
        SecureString Password { get; }

        /// <summary>
        /// Returns the password as a plain string, which PrincipalContext needs because it does not
        /// take a SecureString.
        /// </summary>
        string GetInsecurePassword();

        /// <summary>
        /// Indicates that the provider should derive credentials from 
        /// the <code>Thread.Principal</code>, if possible.
        /// </summary>
        bool UsePassThrough { get; }
    }
}
