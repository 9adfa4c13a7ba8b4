using System;
using System.Net;
using System.Reflection;
using System.Security;

namespace MeldaRix.Lorroro
{
    /// <summary>
    /// Holds the REST session (account url, auth id) and sends API calls with it.
    /// The MELDARIX_SERVICE_URL environment variable, where set, sends every call to that server instead
    /// of the account url's (to point the program at a local stand-in of the service).
    /// </summary>
    public class MeldaRixRestApiWrapper : IMeldaRixApiWrapper
    {
        public MeldaRixRestApiWrapper()
        {
            var name = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
            ToolName = name.Name;
            ToolVersion = name.Version.ToString();
            Protocol = "https";
        }

        public string Protocol { get; set; }
        public string ToolName { get; set; }
        public string ToolVersion { get; set; }
        public string AccountUrl { get; private set; }
        public string UserName { get; private set; }
        public SecureString AuthId { get; private set; }
        public OperatorRoles Roles { get; private set; }

        public int? LongRequestTimeout { get; set; }
        public bool LogApiCallDetails { get; set; }
        public bool IsLoggedIn { get; private set; }

        public event EventHandler LoginChanged;

        public void Login(string accountUrl, string userName, SecureString password)
        {
            AccountUrl = accountUrl;
            UserName = userName;
            var call = new LoginApiCall(userName, password);
            if (!call.Send(SendApiCall))
                throw call.Error;
            var u = call.LoginResponseModel.User;
            Roles = u == null ? null : new OperatorRoles { Employee = u.AccountEmployee, AdminSSO = u.AdminSso, CanSelectFolderZone = u.CanSelectZone };
            _SetSession(call.AuthId);
        }

        /// <summary>
        /// Uses an existing session id (authid) for the given account url / subdomain.
        /// </summary>
        public void Login(string subdomain, string authId)
        {
            AccountUrl = subdomain;
            _SetSession(authId.GetSecureStringSafe());
        }

        public void ReAuth(string userName, SecureString password)
        {
            Login(AccountUrl, userName, password);
        }

        public void Logout()
        {
            if (!IsLoggedIn)
                return;
            try
            {
                new LogoutApiCall().Send(SendApiCall);
            }
            finally
            {
                Roles = null;
                _SetSession(null);
            }
        }

        /// <summary>
        /// Replaces the auth id with an invalid one, so the next call fails as an expired session.
        /// </summary>
        public void SimulateExpiredAuth()
        {
            AuthId = Guid.NewGuid().ToString("N").GetSecureStringSafe();
        }

        public HttpWebResponse SendApiCall(ApiCallBase call)
        {
            if (call.AuthIdRequired && AuthId != null)
                call.SetAuthID(AuthId);
            call.SetToolName(ToolName);
            call.SetToolVersion(ToolVersion);
            call.EnforceRequiredParameters();
            var uri = WebHelpers.BuildApiBaseUri(Protocol, AccountUrl).BuildApiCallUri(call.Page);
            var service = Environment.GetEnvironmentVariable("MELDARIX_SERVICE_URL");
            if (!string.IsNullOrWhiteSpace(service))
                uri = new Uri(new Uri(service), uri.AbsolutePath);
            return WebHelpers.SendRequest(uri, call.QueryStringParameters, call.HeaderParameters,
                call.IsLongCall ? LongRequestTimeout : null, call.PostData, LogApiCallDetails);
        }

        public HttpWebResponse SendApiCallWithPostData(ApiCallBase call)
        {
            return SendApiCall(call);
        }

        private void _SetSession(SecureString authId)
        {
            if (AuthId != null)
                AuthId.Dispose();
            AuthId = authId;
            IsLoggedIn = authId != null;
            LoginChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
