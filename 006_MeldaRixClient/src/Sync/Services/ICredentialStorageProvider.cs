/*
 * Stores and looks up network credentials per user, OAuth tokens by string id, and a device id.
 */
using System.Collections.Generic;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;

namespace MeldaRix.Client.Sync.Services
{
	using System;

	public interface ICredentialStorageProvider
	{
		/// <summary>
		/// The match is made on both the Uri and the user.
		/// </summary>
		SFNetworkCredential GetNetworkCredential(Uri uri, User user);

		/// <summary>
		/// Stores the credential and returns an ID used to uniquely identify it.
		/// </summary>
		string StoreNetworkCredential(SFNetworkCredential credential, User user);

		IEnumerable<SFNetworkCredential> GetNetworkCredentials(User user);

		bool DeleteNetworkCredential(SFNetworkCredential sfNetworkCredential, User user);

		OAuthToken GetOAuthToken(string id);

		/// <summary>
		/// overwriteId defaults to null. Passing an id targets an existing entry, and the returned
		/// string is the id to use with GetOAuthToken.
		/// </summary>
		string StoreOAuthToken(OAuthToken token, string overwriteId = null);

		void DeleteCredentialById(string id);

		void DeleteCredentialsForUser(User user);

		void StoreDeviceId(string deviceId);

		string GetDeviceId();
	}
}
