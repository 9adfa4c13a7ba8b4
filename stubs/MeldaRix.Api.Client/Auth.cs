// Stand-in for the MeldaRix API client, written from its callers: OAuth2.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MeldaRix.Api.Client.Security.Authentication.OAuth2
{
    public interface IOAuthResponse { }

    public class OAuthToken : IOAuthResponse
    {
        [JsonProperty("access_token")] public string AccessToken { get; set; }
        [JsonProperty("subdomain")] public string Subdomain { get; set; }
        [JsonProperty("apicp")] public string ApiControlPlane { get; set; }
        [JsonProperty("appcp")] public string AppControlPlane { get; set; }
        public Uri GetUri() => new Uri("https://" + Subdomain + "." + ApiControlPlane + "/sf/v3/");
    }

    public class OAuthAuthorizationCode : IOAuthResponse { public string Code { get; set; } }

    public class OAuthError : IOAuthResponse
    {
        [JsonProperty("error_description")] public string ErrorDescription { get; set; }
    }

    public class OAuthErrorException : Exception
    {
        public OAuthErrorException(OAuthError error) : base(error.ErrorDescription) { Error = error; }
        public OAuthError Error { get; }
    }

    public interface IOAuthService { }

    public class OAuthService : IOAuthService
    {
        private readonly IMeldaRixClient client;
        private readonly string clientId, clientSecret;
        public OAuthService(IMeldaRixClient client, string clientId, string clientSecret) { this.client = client; this.clientId = clientId; this.clientSecret = clientSecret; }

        public async Task<OAuthToken> PasswordGrantAsync(string username, string password, string subdomain, string applicationControlPlane)
        {
            var uri = MeldaRixClient.Redirect(new Uri("https://" + subdomain + "." + applicationControlPlane + "/oauth/token"));
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "password" }, { "client_id", clientId }, { "client_secret", clientSecret }, { "username", username }, { "password", password }
            });
            using (var http = new HttpClient(new HttpClientHandler { Proxy = client.Configuration?.ProxyConfiguration, UseProxy = client.Configuration?.ProxyConfiguration != null }))
            using (var response = await http.PostAsync(uri, form).ConfigureAwait(false))
            {
                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    OAuthError error = null;
                    try { error = JsonConvert.DeserializeObject<OAuthError>(text); } catch (JsonException) { }
                    throw new OAuthErrorException(error?.ErrorDescription != null ? error : new OAuthError { ErrorDescription = text });
                }
                return JsonConvert.DeserializeObject<OAuthToken>(text);
            }
        }
    }

    public class OAuth2AuthenticationHelper
    {
        private readonly Uri completionUri;
        public OAuth2AuthenticationHelper(Uri completionUri) { this.completionUri = completionUri; }

        public bool IsComplete(Uri navigationUri, out IOAuthResponse response)
        {
            response = null;
            if (!navigationUri.AbsoluteUri.StartsWith(completionUri.AbsoluteUri, StringComparison.OrdinalIgnoreCase)) return false;
            var q = navigationUri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(new[] { '=' }, 2)).ToDictionary(p => Uri.UnescapeDataString(p[0]), p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : "");
            if (q.TryGetValue("error", out var e)) response = new OAuthError { ErrorDescription = q.TryGetValue("error_description", out var d) ? d : e };
            else if (q.TryGetValue("code", out var c)) response = new OAuthAuthorizationCode { Code = c };
            return response != null;
        }
    }
}
