/*
 * Stores and reads credentials by serializing them to JSON, encoding the text as UTF-8 and handing
 * the bytes to the encryption provider under a settings key. A user's network credentials live
 * together as one list under the user's Id plus "-Creds", so each change reads the whole list,
 * edits it and writes it back. OAuth tokens are kept one per key, either a caller-given id or a
 * new GUID, and the device id sits under a fixed key. A static lock serializes the list's
 * read-modify-write steps across instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Security.Authentication;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Client.Core.Diagnostics;
using static MeldaRix.Client.Core.Providers;
using MeldaRix.Client.Core.Services;
using Newtonsoft.Json;
using MeldaRix.Client.Core.Services.Connection;
using MeldaRix.Client.Sync.Services;
using MeldaRix.Client.ViewModels;

namespace MeldaRix.Client.Services
{
    public class CredentialStorageProvider : ICredentialStorageProvider
    {
        private ISettingsProvider settingsProvider;
        /// <summary>
        /// Static so all instances share it; without it two concurrent store or delete calls could
        /// each read the list, and the later write would drop the other's change.
        /// </summary>
        private static readonly object NetworkCredentialLock = new object();

        /// <summary>
        /// Read-side shape of a stored credential: the list is written from SFNetworkCredential
        /// objects, read back into this struct by JSON property name, then rebuilt through the
        /// SFNetworkCredential constructor.
        /// </summary>
        private struct DeserializableNetworkCredential
        {
            public string AuthenticationType { get; set; }

            public Uri ResourceUri { get; set; }

            public string Domain { get; set; }

            public string Password { get; set; }

            public string UserName { get; set; }
        }

        [Interceptor]
        public SFNetworkCredential GetNetworkCredential(Uri uri, User user)
        {
            var credentials = this.GetNetworkCredentials(user);
            if (credentials == null) return null;

            // Matches on Authority only, host plus any non-default port, so a uri for host h on
            // port 8443 matches a stored credential for h:8443 under any path but not one for h on
            // the default port; returns null when nothing matches.
            return credentials.FirstOrDefault(x => x.ResourceUri.Authority == uri.Authority);
        }

        [Interceptor]
        public string StoreNetworkCredential(SFNetworkCredential credential, User user)
        {
            lock (NetworkCredentialLock)
            {
                // With nothing stored, GetNetworkCredentials returns an empty enumerable that is
                // not a List, so the cast yields null and the else branch starts a new list.
                var manualCredentials = this.GetNetworkCredentials(user) as List<SFNetworkCredential>;

                if (manualCredentials != null)
                {
                    // An entry with the same authority and authentication type is replaced rather
                    // than duplicated.
                    var manualCredential = manualCredentials.FirstOrDefault(x => x.ResourceUri.Authority == credential.ResourceUri.Authority
                                                                                && x.AuthenticationType == credential.AuthenticationType);
                    if (manualCredential != null)
                    {
                        manualCredentials.Remove(manualCredential);
                    }
                }
                else
                {
                    manualCredentials = new List<SFNetworkCredential>();
                }

                manualCredentials.Add(credential);

                // For a user whose Id is 42 the key is 42-Creds, and that key is returned to the
                // caller.
                var id = user.Id + "-Creds";
                return this.Store(this.SerializeToBytes(manualCredentials), id);
            }
        }

        [Interceptor]
        public IEnumerable<SFNetworkCredential> GetNetworkCredentials(User user)
        {
            var response = this.Retrieve<List<DeserializableNetworkCredential>>(user.Id + "-Creds");
            if (response == null)
            {
                return Enumerable.Empty<SFNetworkCredential>();
            }

            return response.Select(x => new SFNetworkCredential(x.AuthenticationType, x.ResourceUri, x.UserName, x.Password, x.Domain))
                           .ToList();
        }

        [Interceptor]
        public bool DeleteNetworkCredential(SFNetworkCredential sfNetworkCredential, User user)
        {
            lock (NetworkCredentialLock)
            {
                var manualCredentials = this.GetNetworkCredentials(user) as List<SFNetworkCredential>;
                if (manualCredentials == null)
                {
                    return false;
                }

                var credential = manualCredentials.FirstOrDefault(x => x.ResourceUri.Authority == sfNetworkCredential.ResourceUri.Authority
                                                                       && x.AuthenticationType == sfNetworkCredential.AuthenticationType);
                if (credential != null)
                {
                    manualCredentials.Remove(credential);
                    var id = user.Id + "-Creds";
                    // The shortened list is written back even when it becomes empty, so the key
                    // stays in settings holding an empty list.
                    this.Store(this.SerializeToBytes(manualCredentials), id);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        [Interceptor]
        public OAuthToken GetOAuthToken(string id)
        {
            return this.Retrieve<OAuthToken>(id);
        }

        [Interceptor]
        public string StoreOAuthToken(OAuthToken token, string overwriteId = null)
        {
            // With no overwriteId, Store generates a new GUID key; callers must keep the returned
            // id to read or delete the token later.
            return this.Store(this.SerializeToBytes(token), overwriteId);
        }

        [Interceptor]
        public void DeleteCredentialById(string id)
        {
            // Removes the settings entry directly, bypassing the encryption provider, so it works
            // for any key written by Store.
            this.GetSettingsProvider().Remove(id);
        }

        [Interceptor]
        public void DeleteCredentialsForUser(User user)
        {
            var networkCredentials = this.GetNetworkCredentials(user);
            if (networkCredentials == null)
            {
                return;
            }
            // Each DeleteNetworkCredential call reads and rewrites the whole stored list, so
            // deleting n credentials performs n writes.
            foreach (var networkCredential in networkCredentials)
            {
                this.DeleteNetworkCredential(networkCredential, user);
            }
        }

        [Interceptor]
        public void StoreDeviceId(string deviceId)
        {
            var encryptionProvider = EncryptionProvider.Instance();
            // The generic overload JSON-serializes the string, and GetDeviceId reads it back with
            // the matching generic overload.
            encryptionProvider.ProtectSettings("deviceId", deviceId);
        }

        [Interceptor]
        public string GetDeviceId()
        {
            var encryptionProvider = EncryptionProvider.Instance();
            return encryptionProvider.UnprotectSettings<string>("deviceId");
        }

        internal byte[] SerializeToBytes(object obj)
        {
            var serialized = JsonConvert.SerializeObject(obj);
            return Encoding.UTF8.GetBytes(serialized);
        }

        internal T Retrieve<T>(string id)
        {
            var encryptionProvider = EncryptionProvider.Instance();
            var data = encryptionProvider.UnprotectSettings(id);
            if (data == null)
            {
                // A missing key yields default(T), which is null for the list and token types read
                // here.
                return default(T);
            }
            string credential = Encoding.UTF8.GetString(data, 0, data.Length);
            return JsonConvert.DeserializeObject<T>(credential);
        }

        internal string Store(byte[] data, string overwriteId)
        {
            var actualId = overwriteId ?? Guid.NewGuid().ToString();
            var encryptionProvider = EncryptionProvider.Instance();
            encryptionProvider.ProtectSettings(actualId, data);
            
            return actualId;
        }

        private ISettingsProvider GetSettingsProvider()
        {
            if (this.settingsProvider == null)
            {
                this.settingsProvider = ServiceLocator.Current.GetInstance<ISettingsProvider>();
            }

            return this.settingsProvider;
        }
    }
}
