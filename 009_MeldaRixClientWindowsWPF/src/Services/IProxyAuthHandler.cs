/*
 * Authenticates to a proxy: start for its host, finish with a credential, and recheck the current
 * proxy for a host.
 */
using System;
using System.Net;
using System.Runtime.Caching;

namespace MeldaRix.Client.Windows.WPF.Services
{
    public interface IProxyAuthHandler
    {
        void StartProxyAuth(Uri proxyHost); 
        void FinishProxyAuth(IWebProxy proxy, NetworkCredential proxyCredential);
        void CheckAndUpdateCurrentProxy(IWebProxy proxy,Uri host);
    }
}
