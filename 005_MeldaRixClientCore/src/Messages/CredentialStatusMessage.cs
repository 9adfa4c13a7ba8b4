/*
 * Carries a credential check for one resource URI. The URI is fixed at construction, and the
 * outcome fields are filled in by setters afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client;

namespace MeldaRix.Client.Core.Messages
{
    public class CredentialStatusMessage
    {
        public CredentialStatusMessage(Uri resourceUri)
        {
            ResourceUri = resourceUri;
        }

        public Uri ResourceUri { get; }

        public ICredentials Credential { get; set; }

        public CredentialStatus Status { get; set; }

        public User User { get; set; }

        public ReadOnlyCollection<AuthenticationHeader> WwwAuthenticateHeaders { get; set; }

        /// <summary>
        /// Builds a new list on each read; it is empty when no WWW-Authenticate headers were set.
        /// </summary>
        public IEnumerable<string> Schemes => WwwAuthenticateHeaders?.Select(h => h.Scheme).ToList() ?? new List<string>();

        public string ItemId { get; set; }
    }
}
