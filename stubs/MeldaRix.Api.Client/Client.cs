// Stand-in for the MeldaRix API client, written from its callers: the client and its HTTP layer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Converters;
using MeldaRix.Api.Client.Entities;
using MeldaRix.Api.Client.Exceptions;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Requests;
using MeldaRix.Api.Client.Security.Authentication;
using MeldaRix.Api.Client.Transfers;
using MeldaRix.Api.Client.Transfers.Downloaders;
using MeldaRix.Api.Client.Transfers.Uploaders;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace MeldaRix.Api.Client
{
    public class Configuration
    {
        public static bool IsNetCore { get; set; }
        public static Configuration Default() => new Configuration();
        public IDictionary<string, IEnumerable<ClientCapability>> ClientCapabilities { get; set; }
        public IWebProxy ProxyConfiguration { get; set; }
        public int HttpTimeout { get; set; } = 100000;
        public string ToolName { get; set; } = "MeldaRix.Api.Client";
    }

    public interface IMeldaRixClient
    {
        Uri BaseUri { get; set; }
        Configuration Configuration { get; }
        ItemsEntity Items { get; }
        UsersEntity Users { get; }
        AccountsEntity Accounts { get; }
        GroupsEntity Groups { get; }
        ActiveDirectoryEntity ActiveDirectory { get; }
        PoliciesEntity Policies { get; }
        SessionsEntity Sessions { get; }
        AccessControlsEntity AccessControls { get; }
        SharesEntity Shares { get; }
        FavoritesEntity Favorites { get; }
        EntityBase FavoriteFolders { get; }
        CapabilitiesEntity Capabilities { get; }
        EncryptedEmailsEntity EncryptedEmails { get; }
        void SetConfiguration(Configuration configuration);
        string GetProvider(Uri uri);
        void AddCredentials(Uri uri, string authType, ICredentials credentials);
        void AddOAuthCredentials(Uri uri, string accessToken);
        bool HasCredentials(Uri uri, string authScheme = null);
        NetworkCredential GetCredential(Uri uri);
        void RemoveCredentials(Uri uri, string authType);
        Task ExecuteAsync(IQuery query, CancellationToken token = default(CancellationToken));
        Task<T> ExecuteAsync<T>(IQuery<T> query, CancellationToken token = default(CancellationToken)) where T : class;
        Task<Stream> ExecuteAsync(IStreamQuery query, CancellationToken token = default(CancellationToken));
        Task<Stream> ExecuteAsync(IQuery<Stream> query, CancellationToken token = default(CancellationToken));
        AsyncUploaderBase GetAsyncFileUploader(UploadSpecificationRequest request, Stream stream, FileUploaderConfig config = null);
        AsyncUploaderBase GetAsyncFileUploader(ActiveUploadState state, UploadSpecificationRequest request, Stream stream, FileUploaderConfig config = null);
        AsyncFileDownloader GetAsyncFileDownloader(Item item);
    }

    public interface IInternalMeldaRixClient : IMeldaRixClient
    {
        WorkflowsEntity Workflows { get; }
        FileLockEntity FileLock { get; }
        IntegrationsEntity Integrations { get; }
        BelbeTixEntity BelbeTix { get; }
    }

    public class MeldaRixClient : IMeldaRixClient
    {
        private readonly Dictionary<string, NetworkCredential> credentials = new Dictionary<string, NetworkCredential>();
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        private HttpClient http;

        public MeldaRixClient(string baseUri, Configuration configuration = null)
        {
            BaseUri = new Uri(baseUri);
            SetConfiguration(configuration ?? Configuration.Default());
            Items = new ItemsEntity(this); Users = new UsersEntity(this); Accounts = new AccountsEntity(this);
            Groups = new GroupsEntity(this); ActiveDirectory = new ActiveDirectoryEntity(this); Policies = new PoliciesEntity(this);
            Sessions = new SessionsEntity(this); AccessControls = new AccessControlsEntity(this); Shares = new SharesEntity(this);
            Favorites = new FavoritesEntity(this); FavoriteFolders = new EntityBase(this, "FavoriteFolders");
            Capabilities = new CapabilitiesEntity(this); EncryptedEmails = new EncryptedEmailsEntity(this);
        }

        public Uri BaseUri { get; set; }
        public Configuration Configuration { get; set; }
        public ItemsEntity Items { get; }
        public UsersEntity Users { get; }
        public AccountsEntity Accounts { get; }
        public GroupsEntity Groups { get; }
        public ActiveDirectoryEntity ActiveDirectory { get; }
        public PoliciesEntity Policies { get; }
        public SessionsEntity Sessions { get; }
        public AccessControlsEntity AccessControls { get; }
        public SharesEntity Shares { get; }
        public FavoritesEntity Favorites { get; }
        public EntityBase FavoriteFolders { get; }
        public CapabilitiesEntity Capabilities { get; }
        public EncryptedEmailsEntity EncryptedEmails { get; }

        public static string GetProvider(Uri uri)
        {
            var seg = uri.Segments;
            return seg.Length > 1 ? seg[1].Trim('/') : "sf";
        }

        string IMeldaRixClient.GetProvider(Uri uri) => GetProvider(uri);

        public void SetConfiguration(Configuration configuration)
        {
            Configuration = configuration;
            var handler = new HttpClientHandler { Credentials = new CredentialLookup(this), Proxy = configuration.ProxyConfiguration, UseProxy = configuration.ProxyConfiguration != null };
            http = new HttpClient(handler) { Timeout = TimeSpan.FromMilliseconds(configuration.HttpTimeout) };
        }

        private static string Key(Uri uri, string scheme) => uri.Host.ToLowerInvariant() + "|" + (scheme ?? "").ToLowerInvariant();

        public void AddCredentials(Uri uri, string authType, ICredentials credentials) =>
            this.credentials[Key(uri, authType)] = credentials.GetCredential(uri, authType);
        public void AddOAuthCredentials(Uri uri, string accessToken) => tokens[uri.Host.ToLowerInvariant()] = accessToken;
        public bool HasCredentials(Uri uri, string authScheme = null) =>
            tokens.ContainsKey(uri.Host.ToLowerInvariant()) || credentials.Keys.Any(k => authScheme == null ? k.StartsWith(uri.Host.ToLowerInvariant() + "|") : k == Key(uri, authScheme));
        public NetworkCredential GetCredential(Uri uri) =>
            credentials.Where(c => c.Key.StartsWith(uri.Host.ToLowerInvariant() + "|")).Select(c => c.Value).FirstOrDefault();
        public void RemoveCredentials(Uri uri, string authType)
        {
            credentials.Remove(Key(uri, authType));
            if (authType == null || authType.Equals("Bearer", StringComparison.OrdinalIgnoreCase)) tokens.Remove(uri.Host.ToLowerInvariant());
        }

        private class CredentialLookup : ICredentials
        {
            private readonly MeldaRixClient c;
            public CredentialLookup(MeldaRixClient c) { this.c = c; }
            public NetworkCredential GetCredential(Uri uri, string authType) =>
                c.credentials.TryGetValue(Key(uri, authType), out var n) ? n : c.credentials.TryGetValue(Key(uri, ""), out n) ? n : null;
        }

        internal static JsonSerializerSettings SerializerSettings => new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new ODataConverter(), new StringEnumConverter() }
        };

        /// <summary>Redirects a request to MELDARIX_SERVICE_URL when set, keeping path and query.</summary>
        internal static Uri Redirect(Uri uri)
        {
            var over = Environment.GetEnvironmentVariable("MELDARIX_SERVICE_URL");
            if (string.IsNullOrEmpty(over)) return uri;
            var o = new Uri(over);
            return new UriBuilder(uri) { Scheme = o.Scheme, Host = o.Host, Port = o.Port }.Uri;
        }

        internal async Task<HttpResponseMessage> SendAsync(QueryBase query, CancellationToken token)
        {
            var uri = ApiRequest.FromQuery(query).GetComposedUri();
            var request = new HttpRequestMessage(new HttpMethod(query.HttpMethod ?? "GET"), Redirect(uri));
            if (tokens.TryGetValue(uri.Host.ToLowerInvariant(), out var t) || (t = tokens.Values.LastOrDefault()) != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", t);
            if (query.Body is Stream st)
                request.Content = new StreamContent(st);
            else if (query.Body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(query.Body, SerializerSettings), Encoding.UTF8, "application/json");
            var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);
            if ((int)response.StatusCode < 400) return response;
            string text;
            using (response) text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.Unauthorized && response.Headers.WwwAuthenticate.Count > 0)
                throw new WebAuthenticationException("Authentication failed: " + text,
                    response.Headers.WwwAuthenticate.Select(h => new AuthenticationHeader(h.Scheme, h.Parameter)).ToList()) { RequestUri = uri };
            throw ODataException.FromResponse(response.StatusCode, text);
        }

        public virtual async Task ExecuteAsync(IQuery query, CancellationToken token = default(CancellationToken))
        {
            (await SendAsync((QueryBase)query, token).ConfigureAwait(false)).Dispose();
        }

        public virtual async Task<T> ExecuteAsync<T>(IQuery<T> query, CancellationToken token = default(CancellationToken)) where T : class
        {
            var response = await SendAsync((QueryBase)query, token).ConfigureAwait(false);
            if (typeof(T) == typeof(Stream)) return (T)(object)await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            string text;
            using (response) text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return string.IsNullOrWhiteSpace(text) ? null : JsonConvert.DeserializeObject<T>(text, SerializerSettings);
        }

        public virtual Task<Stream> ExecuteAsync(IStreamQuery query, CancellationToken token = default(CancellationToken)) => ExecuteAsync<Stream>(query, token);

        public virtual Task<Stream> ExecuteAsync(IQuery<Stream> query, CancellationToken token = default(CancellationToken)) => ExecuteAsync<Stream>(query, token);

        public AsyncUploaderBase GetAsyncFileUploader(UploadSpecificationRequest request, Stream stream, FileUploaderConfig config = null) =>
            new AsyncUploaderBase(this, request, stream, config);
        public AsyncUploaderBase GetAsyncFileUploader(ActiveUploadState state, UploadSpecificationRequest request, Stream stream, FileUploaderConfig config = null) =>
            new AsyncUploaderBase(this, request, stream, config);
        public AsyncFileDownloader GetAsyncFileDownloader(Item item) => new AsyncFileDownloader(this, item);
    }

    public class InternalMeldaRixClient : MeldaRixClient, IInternalMeldaRixClient
    {
        public InternalMeldaRixClient(string baseUri, Configuration configuration = null) : base(baseUri, configuration)
        {
            Workflows = new WorkflowsEntity(this); FileLock = new FileLockEntity(this);
            Integrations = new IntegrationsEntity(this); BelbeTix = new BelbeTixEntity(this);
        }

        public WorkflowsEntity Workflows { get; }
        public FileLockEntity FileLock { get; }
        public IntegrationsEntity Integrations { get; }
        public BelbeTixEntity BelbeTix { get; }
    }
}

namespace MeldaRix.Api.Client.Services
{
    public class ODataFactory
    {
        private static readonly ODataFactory instance = new ODataFactory();
        public static ODataFactory GetInstance() => instance;
        public Type FindModelType(Type type) => type;
        public object Create(string typeName) =>
            Activator.CreateInstance(typeof(Models.ODataObject).Assembly.GetType(typeName.Contains(".") ? typeName : typeof(Models.ODataObject).Namespace + "." + typeName));
    }
}

namespace MeldaRix.Api.Client.Converters
{
    /// <summary>Creates the model subclass named by "odata.type".</summary>
    public class ODataConverter : JsonConverter
    {
        public override bool CanWrite => false;
        public override bool CanConvert(Type t) => typeof(ODataObject).IsAssignableFrom(t);
        public override void WriteJson(JsonWriter w, object v, JsonSerializer s) => throw new NotSupportedException();
        public override object ReadJson(JsonReader r, Type t, object existing, JsonSerializer s)
        {
            if (r.TokenType == JsonToken.Null) return null;
            var jo = JObject.Load(r);
            var name = (string)jo["odata.type"];
            var sub = name == null ? null : typeof(ODataObject).Assembly.GetType(name);
            var o = existing ?? Activator.CreateInstance(sub != null && t.IsAssignableFrom(sub) ? sub : t);
            s.Populate(jo.CreateReader(), o);
            return o;
        }
    }

    public static class LoggingConverter
    {
        public static string GetHash(string value)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(value ?? ""))).Replace("-", "");
        }
    }
}
