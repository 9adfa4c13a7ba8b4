using System.Net;

namespace MeldaRix.Client.Windows.Umt.Core.Services
{
    /// <summary>
    /// Proxy state shared by the login window and ProxyService.
    /// </summary>
    public static class UmtConnectionService
    {
        public static bool RequireProxyAuth { get; set; }

        public static string ProxyServerHost { get; set; }

        /// <summary>
        /// Gives a proxy without credentials the current user's default credentials.
        /// </summary>
        public static void TrySetDefaultCredentials(IWebProxy proxy)
        {
            if (proxy != null && proxy.Credentials == null)
                proxy.Credentials = CredentialCache.DefaultCredentials;
        }
    }
}
