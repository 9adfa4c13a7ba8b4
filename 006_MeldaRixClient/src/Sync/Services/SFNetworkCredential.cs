/*
 * NetworkCredential that also carries an authentication type and the resource URI it applies to.
 * The user name, password and domain are passed to the base class.
 */
using System;
using System.Net;

namespace MeldaRix.Client.Sync.Services
{
    public class SFNetworkCredential : NetworkCredential
    {
        public string AuthenticationType { get; set; }
        public Uri ResourceUri { get; set; }

        public SFNetworkCredential(string authType, Uri resourceUri, string username, string password, string domain)
            : base(username, password, domain)
        {
            this.AuthenticationType = authType;
            this.ResourceUri = resourceUri;
        }
    }
}
