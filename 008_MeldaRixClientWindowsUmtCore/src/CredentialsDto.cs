using System;
using System.Security;
using Newtonsoft.Json.Bson;
using MeldaRix.Api.Client.Logging;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Lorroro;
using MeldaRix.Client.Windows.Umt.Core.Helpers;
using Newtonsoft.Json;

namespace MeldaRix.Client.Windows.Umt.Core
{
    public static class CredentialsExtensions
    {
        /// <summary>
        /// Assigns the provider's SecureString reference itself. If the provider is an
        /// SfadiDomainCredentialProvider, disposing it clears and disposes the password this object
        /// then holds.
        /// </summary>
        public static DomainCredentials ToDomainCredentials(this IDomainCredentialProvider credProvider)
        {
            return new DomainCredentials()
            {
                DomainName = credProvider.DomainName,
                UserName = credProvider.UserName,
                Password = credProvider.Password
            };
        }



        #region Writing (helper funcs used by Persist)

        /// <summary>
        /// A null DTO throws, while a null writer writes nothing. The property names match the DTO
        /// field names, and the byte arrays are written as BSON binary values.
        /// </summary>
        public static void Write(this BsonWriter bw, DomainCredentialsDto creds)
        {
            if (creds == null)
            {
                throw new ArgumentNullException(nameof(creds));
            }
            if (bw != null)
            {
                bw.WriteStartObject();
                bw.WritePropertyName("DomainName");
                bw.WriteValue(creds.DomainName);
                bw.WritePropertyName("UserName");
                bw.WriteValue(creds.UserName);
                bw.WritePropertyName("Password");
                bw.WriteValue(creds.Password);
                bw.WriteEndObject();
            }
        }


        /// <summary>
        /// Same contract as the domain overload, writing AccountUrl and AuthToken.
        /// </summary>
        public static void Write(this BsonWriter bw, MeldaRixCredentialsDto creds)
        {
            if (creds == null)
            {
                throw new ArgumentNullException(nameof(creds));
            }
            if (bw != null)
            {
                bw.WriteStartObject();
                bw.WritePropertyName("AccountUrl");
                bw.WriteValue(creds.AccountUrl);
                bw.WritePropertyName("AuthToken");
                bw.WriteValue(creds.AuthToken);
                bw.WriteEndObject();
            }
        }

        #endregion

    }




    #region SFADI Client Credentials

    [Serializable]
    public class MeldaRixCredentialsDto
    {
        public MeldaRixCredentialsDto()
        {
        }


        /// <summary>
        /// The token is serialized to JSON before it is protected. The MeldaRixCredentials
        /// constructor reverses this with JsonConvert.
        /// </summary>
        public MeldaRixCredentialsDto(MeldaRixCredentials creds, ProtectedDataProvider protector)
        {
            this.AccountUrl = protector.Protect(creds.Subdomain);
            this.AuthToken = protector.Protect(JsonConvert.SerializeObject(creds.AuthToken));
        }

        /// <summary>
        /// Holds the protected Subdomain, while AuthToken holds the protected token JSON.
        /// </summary>
        public byte[] AccountUrl;
        public byte[] AuthToken;
    }

    #endregion


    #region Domain Credentials
 
    [Serializable]
    public class DomainCredentialsDto
    {
        public DomainCredentialsDto()
        {
        }


        public DomainCredentialsDto(DomainCredentials creds, ProtectedDataProvider protector)
        {
            this.DomainName = protector.Protect(creds.DomainName);
            this.UserName = protector.Protect(creds.UserName);
            // Password is passed as a SecureString; DomainCredentials reverses this with
            // UnProtectSecure.
            this.Password = protector.Protect(creds.Password);
        }


        public byte[] DomainName;
        public byte[] UserName;
        public byte[] Password;
    }

    #endregion
}
