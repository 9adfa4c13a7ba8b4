/*
 * Defines plain credentials for a domain and for a MeldaRix account, their protected byte-array
 * DTO forms, and the BSON writers for those DTOs. The plain and DTO classes convert in both
 * directions through a ProtectedDataProvider, field by field, with passwords kept as SecureString
 * on the plain side. SfadiDomainCredentialProvider wraps domain credentials for
 * IDomainCredentialProvider, turning blank input into null and switching to pass-through when
 * neither a user name nor a password is given.
 */
using System;
using System.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace MeldaRix.Lorroro
{
    #region Credentials

    public class SfadiDomainCredentialProvider : IDomainCredentialProvider, IDisposable
    {
        /// <summary>
        /// A null creds throws NullReferenceException before any field is set.
        /// </summary>
        public SfadiDomainCredentialProvider(MeldaRix.Lorroro.DomainCredentials creds)
            : this(creds.DomainName, creds.UserName, creds.Password)
        { }

        /// <summary>
        /// Blank names become null and an empty password becomes null; a non-empty password is
        /// stored through OtherExtensions.CopySecureString. Example: ("corp", "", empty password)
        /// gives DomainName corp, UserName null and UsePassThrough true, since the domain does not
        /// count.
        /// </summary>
        public SfadiDomainCredentialProvider(string domainName, string userName, SecureString pw)
        {
            DomainName = string.IsNullOrWhiteSpace(domainName) ? null : domainName;
            UserName = string.IsNullOrWhiteSpace(userName) ? null : userName;
            Password = (pw == null || pw.Length < 1) ? null : OtherExtensions.CopySecureString(pw);

            UsePassThrough = (this.UserName == null) && (this.Password == null);
        }

        #region IDomainCredentialProvider

        public string DomainName
        {
            get;
            private set;
        }

        public string UserName
        {
            get;
            private set;
        }

        public SecureString Password
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns null when no password is stored, otherwise the password as a plain string.
        /// </summary>
        public string GetInsecurePassword()
        {
            if (this.Password == null) { return null; }

            return this.Password.GetInsecureString();
        }

        public bool UsePassThrough
        { get; private set; }

        /// <summary>
        /// Clears and disposes the stored Password; the property still refers to it afterwards, so
        /// GetInsecurePassword must not be called after Dispose.
        /// </summary>
        public void Dispose()
        {
            if (this.Password != null)
            {
                this.Password.Clear();
                this.Password.Dispose();
            }
        }

        #endregion
    }
    #endregion

    public class DomainCredentials
    {
        public String DomainName;
        public String UserName;
        public SecureString Password;

        public DomainCredentials() { }

        /// <summary>
        /// Each field is decrypted with the given provider; the password goes through
        /// UnProtectSecure into a SecureString.
        /// </summary>
        public DomainCredentials(DomainCredentialsDto dto, ProtectedDataProvider protector)
        {
            this.DomainName = protector.UnProtect(dto.DomainName);
            this.UserName = protector.UnProtect(dto.UserName);
            this.Password = protector.UnProtectSecure(dto.Password);
        }
    }

    [Serializable]
    public class DomainCredentialsDto
    {
        public Byte[] DomainName;
        public Byte[] UserName;
        public Byte[] Password;

        public DomainCredentialsDto() { }

        /// <summary>
        /// Encrypts each field into bytes; the password overload takes the SecureString directly.
        /// </summary>
        public DomainCredentialsDto(DomainCredentials creds, ProtectedDataProvider protector)
        {
            this.DomainName = protector.Protect(creds.DomainName);
            this.UserName = protector.Protect(creds.UserName);
            this.Password = protector.Protect(creds.Password);
        }
    }

    public class MeldaRixCredentials
    {
        public MeldaRixCredentials() { }

        public MeldaRixCredentials(MeldaRixCredentialsDto dto, ProtectedDataProvider protector)
        {
            this.AccountUrl = protector.UnProtect(dto.AccountUrl);
            this.UserName = protector.UnProtect(dto.UserName);
            this.Password = protector.UnProtectSecure(dto.Password);
        }

        public String AccountUrl { get; set; }
        public String UserName { get; set; }
        public SecureString Password { get; set; }
    }

    [Serializable]
    public class MeldaRixCredentialsDto
    {
        public Byte[] AccountUrl;
        public Byte[] UserName;
        public Byte[] Password;

        public MeldaRixCredentialsDto() { }

        public MeldaRixCredentialsDto(MeldaRixCredentials creds, ProtectedDataProvider protector)
        {
            this.AccountUrl = protector.Protect(creds.AccountUrl);
            this.UserName = protector.Protect(creds.UserName);
            this.Password = protector.Protect(creds.Password);
        }
    }

    #region Serialization Extension Methods

    public static class CredentialsExtensions
    {
        /// <summary>
        /// Copies references only, so when the provider is a SfadiDomainCredentialProvider,
        /// disposing it also clears this Password.
        /// </summary>
        public static DomainCredentials ToDomainCredentials(this IDomainCredentialProvider credProvider)
        {
            return new DomainCredentials
            {
                DomainName = credProvider.DomainName,
                UserName = credProvider.UserName,
                Password = credProvider.Password
            };
        }

        /// <summary>
        /// A null DTO throws, but a null writer returns silently; the three byte arrays are written
        /// as BSON binary values.
        /// </summary>
        public static void Write(this BsonWriter bw, DomainCredentialsDto creds)
        {
            if (creds == null) { throw new ArgumentNullException("creds"); }
            if (bw == null) { return; }

            bw.WriteStartObject();
            bw.WritePropertyName(@"DomainName");
            bw.WriteValue(creds.DomainName);
            bw.WritePropertyName(@"UserName");
            bw.WriteValue(creds.UserName);
            bw.WritePropertyName(@"Password");
            bw.WriteValue(creds.Password);
            bw.WriteEndObject();
        }

        /// <summary>
        /// Follows the same rules as the domain overload, for the account URL, user name and
        /// password.
        /// </summary>
        public static void Write(this BsonWriter bw, MeldaRixCredentialsDto creds)
        {
            if (creds == null) { throw new ArgumentNullException("creds"); }
            if (bw == null) { return; }

            bw.WriteStartObject();
            bw.WritePropertyName(@"AccountUrl");
            bw.WriteValue(creds.AccountUrl);
            bw.WritePropertyName(@"UserName");
            bw.WriteValue(creds.UserName);
            bw.WritePropertyName(@"Password");
            bw.WriteValue(creds.Password);
            bw.WriteEndObject();
        }
    }
    #endregion
}
