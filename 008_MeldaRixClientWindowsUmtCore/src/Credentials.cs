/*
 * Turns stored credential data back into usable objects and wraps domain credentials for callers
 * that need an IDomainCredentialProvider. Both DTO-based constructors run every field through a
 * ProtectedDataProvider's unprotect methods, reversing what the DTO constructors protect.
 * SfadiDomainCredentialProvider normalizes blank values to null, decides pass-through from them,
 * and clears its password on Dispose.
 */
using System;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Lorroro;
using MeldaRix.Client.Windows.Umt.Core.Helpers;
using System.Security;
using MeldaRix.Lorroro;

namespace MeldaRix.Client.Windows.Umt.Core
{
    #region MeldaRix Credentials

    public class MeldaRixCredentials
    {
        public MeldaRixCredentials()
        {
        }

        public MeldaRixCredentials(MeldaRixCredentialsDto dto, ProtectedDataProvider protector)
        {
            this.Subdomain = protector.UnProtect(dto.AccountUrl);

            var tokenJson = protector.UnProtect(dto.AuthToken);
            // The token was stored as JSON. A null result leaves AuthToken null instead of being
            // deserialized.
            if (tokenJson != null)
            {
                this.AuthToken = Newtonsoft.Json.JsonConvert.DeserializeObject<OAuthToken>(tokenJson);
            }
        }
         

        public string Subdomain { get; set; }
        public OAuthToken AuthToken { get; set; }
    }

    #endregion



    #region Domain Credentials

    public class SfadiDomainCredentialProvider : IDomainCredentialProvider, IDisposable
    {
        public SfadiDomainCredentialProvider(DomainCredentials creds) : this(creds.DomainName, creds.UserName, creds.Password)
        {
           
        }


        public SfadiDomainCredentialProvider(string domainName, string userName, SecureString pw)
        {
            DomainName = string.IsNullOrWhiteSpace(domainName) ? null : domainName;
            UserName = string.IsNullOrWhiteSpace(userName) ? null : userName;
            // A null or zero-length password becomes null. Otherwise the CopySecureString result
            // is kept, and Dispose clears and disposes that stored instance.
            Password = pw == null || pw.Length < 1 ? null : pw.CopySecureString();
            // Example: domain "CORP" with a blank user name and a null password gives
            // UsePassThrough true. The domain name plays no part in this decision.
            UsePassThrough = UserName == null && Password == null;
        }


        // We are implementing the interface members
        public string DomainName { get; private set; }
        public string UserName { get; private set; }
        public SecureString Password { get; private set; }

        public string GetInsecurePassword()
        {
            // Null when no password is held.
            return Password?.GetInsecureString();
        }



        // We are defining this property
        public bool UsePassThrough { get; private set; }



        public void Dispose()
        {
            if (Password != null)
            {
                Password.Clear();
                Password.Dispose();
            }
        }
    }


    public class DomainCredentials
    {
        public DomainCredentials()
        {

        }


        public DomainCredentials(DomainCredentialsDto dto, ProtectedDataProvider protector)
        {
            DomainName = protector.UnProtect(dto.DomainName);
            UserName = protector.UnProtect(dto.UserName);
            // Unprotected through UnProtectSecure, so the password stays a SecureString.
            Password = protector.UnProtectSecure(dto.Password);
        }


        public string DomainName;
        public string UserName;
        public SecureString Password;
    }

    #endregion
}
