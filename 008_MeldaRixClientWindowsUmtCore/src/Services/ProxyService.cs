using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using NullGuardEx;
using MeldaRix.Api.Client;
using MeldaRix.Client.Core;
using MeldaRix.Client.Services;
using MeldaRix.Client.ViewModels;
using MeldaRix.Client.Windows.Umt.Core.Helpers;
using JalvaRa.Network;

namespace MeldaRix.Client.Windows.Umt.Core.Services
{
    /// <summary>
    /// Get and set a shared proxy, used by all outbound HttpWebRequests.
    /// </summary>
    public class ProxyService : IProxyService
    {
        [NotNull] private readonly IAppService AppService;
        [NotNull] private readonly Func<MeldaRix.Api.Client.Configuration> clientConfigurationFactory;
        private readonly object proxylock;

        /// <summary>
        /// If this is true, then this client has already attempted 
        /// to import the exported proxy config values.  It is set just before
        /// the exported proxy settings are read, so that later calls to LoadExportedProxy()
        /// only load the system/local proxy settings via LoadProxy().
        /// </summary>
        private bool proxyImportAlreadyAttempted = false;

        public ProxyService([CheckNull] IAppService appService, [NotNull]Func<MeldaRix.Api.Client.Configuration> clientConfigurationFactory)
        {
            // Only appService is checked here; a null configuration factory is accepted and would
            // fail later, inside RefreshMeldaRixClientConfiguration.
            if (appService == null)
                throw new ArgumentNullException("appService", "[NullGuardEx] appService is null.");
            this.proxylock = new object();
            this.AppService = appService;
            this.clientConfigurationFactory = clientConfigurationFactory;
        }

        /// <summary>
        /// Get and set a shared proxy, used by all outbound HttpWebRequests.
        /// </summary>
        public void SetProxy(IWebProxy newProxy = null)
        {
            try
            {
                // No argument means the proxy is reloaded from saved settings, or from the system
                // proxy.
                if (newProxy == null)
                {
                    newProxy = LoadProxy();
                }

                // The lock keeps Proxy, the process-wide default and the client configuration
                // changing together when SetProxy is called from several threads.
                lock(this.proxylock)
                {                
                    AppService.LoggingService.Info("[ProxyService.SetProxy] Setting new proxy.");
                    Proxy = newProxy;
                    WebRequest.DefaultWebProxy = newProxy;
                    RefreshMeldaRixClientConfiguration(newProxy);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failed call can leave the previous proxy
                // in place.
                AppService.LoggingService.Error(ex, "[ProxyService]->SetProxy:  Error setting global proxy.");
            }
        }
        
        /// <summary>
        /// Load and return the current proxy, based on the MeldaRix settings and .Net Default config.
        /// </summary>
        public IWebProxy Proxy { get; private set; }

        /// <summary>
        /// Load and return the preferred proxy settings from, in preferential order:
        ///     1st  MeldaRix saved proxy config
        ///     2nd  .Net system proxy
        /// </summary>
        private IWebProxy LoadProxy()
        {
            IWebProxy newProxy = null;

            // -- Check the standard locations for a proxy configuration
            try
            {
                newProxy = new ProxyConfiguration().GetProxyFromSavedConfig();
                AppService.LoggingService.Info("[ProxyService] Loaded proxy config.");
            }
            catch(UriFormatException uriEx)
            {
                AppService.LoggingService.Warn(uriEx, "[ProxyService] URI Exception getting request from MeldaRix Common factory.");
                // A malformed saved proxy URI is treated as having no saved proxy, so the code
                // falls through to the system proxy.
                newProxy = null;
            }
            catch(Exception ex)
            {
                AppService.LoggingService.Error(ex, "[ProxyService]->LoadProxy:  Error loading proxy.");
            }

            // -- Finally, if nothing could be preserved or loaded, try to load the system proxy
            if (newProxy == null)
            {
                AppService.LoggingService.Info("<NULL> Proxy from JalvaRa.Network.HttpWebRequestFactory.CreateWebRequest - Getting system proxy from .Net ...");
                // This is the fallback, so LoadProxy normally returns a non-null proxy.
                newProxy = WebRequest.GetSystemWebProxy();
            }

            return newProxy;
        }

        public string DefaultProxyExportFilePath
        {
            get
            {
                // Passing the Create option makes the common application data folder get created
                // if missing, but not the subfolders below it, so exporting can fail when those do
                // not exist.
                return Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.Create),
                        @"Obrotro\MeldaRix\User Management Tool",
                        @"proxy.config");
            }
        }

        public bool ProxyExportFileExists(string filepath = null)
        {
            if (filepath == null)
            {
                filepath = DefaultProxyExportFilePath;
            }

            return File.Exists(filepath);
        }

        public void ImportProxy()
        {
            // Whatever LoadExportedProxy returns, including null from a file that yields no proxy,
            // is passed on, and SetProxy then falls back to LoadProxy.
            SetProxy(LoadExportedProxy());
        }

        /// <summary>
        /// Attempt to load and return a proxy from the exported proxy settings - if available.
        /// This proxy may be evaluated by the MeldaRix client before it is finally set and updated to
        /// the client configuration.
        /// </summary>
        private IWebProxy LoadExportedProxy()
        {
            // -- Check for a failsafe
            if (proxyImportAlreadyAttempted)
            {
                // -- Attempting to import a proxy failed, so reload the system/local proxy settings only.
                return LoadProxy();
            }

            // -- Load the proxy settings from a migrating file if applicable
            if(!ProxyExportFileExists())
            {
                // Without an export file, the flag stays false so a file that appears later is
                // still imported.
                proxyImportAlreadyAttempted = false;
                return LoadProxy();
            }

            // Set before reading the file, so an import that throws is not retried on later calls.
            proxyImportAlreadyAttempted = true;
            AppService.LoggingService.Info("[ProxyService  Found exported proxy settings at:  " + DefaultProxyExportFilePath);

            // -- Retrieve the exported proxy settings and apply them.
            var proxyToSetUp = ImportProxySettings(null, Configuration.GetProtectedDataProvider()).GetProxyFromCurrentConfig();
            AppService.LoggingService.Info(proxyToSetUp == null
                ? "!! Attempted to retrieve proxy from exported config file - but the resulting proxy was NULL"
                : "Retrieved proxy settings from file.");

            return proxyToSetUp;
        }

        /// <summary>
        /// This method exports ProxyConfiguration in to independent file. 
        /// Usually it is used to retain proxy configurations from one 
        /// version to another during un-installation process.
        /// Used by core application for both v1 and v2
        /// </summary>
        /// <param name="filePath">It is the file path</param>
        /// <param name="protector">protector to be used. In case of v2, its DPAPI protector</param>
        public void ExportProxySettings(ProxyConfiguration proxyConfig, string filepath = null, ProtectedDataProvider protector = null)
        {
            if (proxyConfig == null)
            {
                throw new ArgumentNullException("proxyConfig");
            }

            if (filepath == null)
            {
                filepath = DefaultProxyExportFilePath;
            }

            // The format and encryption are decided by ProxyHelpers; the same protector must be
            // supplied to ImportProxySettings for the file to read back.
            byte[] proxyConfigBlob = ProxyHelpers.SerializeProxySettings(proxyConfig, protector);

            // Overwrites any existing file at the path.
            File.WriteAllBytes(filepath, proxyConfigBlob);
        }

        /// <summary>
        /// This method imports proxy configuration from a file
        /// This is used by core application as well as installer
        /// </summary>
        /// <param name="filePath">filepath to look for in</param>
        /// <param name="protector">protector object to be used for decryption</param>
        /// <returns>Proxy congiguration object</returns>
        public ProxyConfiguration ImportProxySettings(string filepath = null, ProtectedDataProvider protector = null)
        {
            if (filepath == null)
            {
                filepath = DefaultProxyExportFilePath;
            }

            // Throws if the file is missing; callers are expected to check ProxyExportFileExists
            // first.
            return ProxyHelpers.DeserializeProxySettings(File.ReadAllBytes(filepath), protector);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We need to use top level exception block here")]
        private void RefreshMeldaRixClientConfiguration([NotNull] IWebProxy proxy)
        {
            try
            {
                // When no client is registered yet, only the global proxy is updated; the client
                // picks up WebRequest.DefaultWebProxy or a later refresh.
                if (!ServiceLocator.Current.IsRegistered<IMeldaRixClient>())
                {
                    return;
                }

                var client = ServiceLocator.Current.GetInstance<IMeldaRixClient>();

                AppService.LoggingService.Info("[ProxyService] Re-initializing MeldaRixClient with current system proxy");

                // New configuration
                var newConfig = clientConfigurationFactory();

                // Assigning proxy to be used
                newConfig.ProxyConfiguration = proxy;

                // Applies default credentials to the proxy before the client receives the new
                // configuration.
                UmtConnectionService.TrySetDefaultCredentials(newConfig.ProxyConfiguration);

                // set new configuration
                client.SetConfiguration(newConfig);
            }
            catch (Exception ex)
            {
                // Only the message is logged and the exception is swallowed, so a failed refresh
                // leaves the client on its previous configuration.
                AppService.LoggingService.Error(ex.Message);
            }
        }
    }
}
