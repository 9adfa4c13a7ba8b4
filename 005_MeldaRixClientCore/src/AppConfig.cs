using NullGuardEx;
using MeldaRix.Client.Core.Extensions;
using System.Collections.Generic;
using System.Linq;
using MeldaRix.Api.Client;
using System.Reflection;

namespace MeldaRix.Client.Core
{
    /// <summary>
    /// Properties to the MeldaRix client library and related plug-ins.
    /// </summary>
    public class AppConfig
    {
        /// <summary>
        /// Creates a new <c>AppConfig</c> instance.
        /// </summary>
        /// <param name="oAuthClientId">
        /// The OAuth client ID associated with the plug-in. This value can be obtained
        /// through the MeldaRix API web site.
        /// </param>
        /// <param name="oAuthClientSecret">
        /// The OAuth client secret associated with the plug-in. This value can be obtained
        /// through the MeldaRix API web site.
        /// </param>
        /// <param name="supportsConnectors">
        /// Whether the plug-in should support the network shares and SharePoint connectors.
        /// <c>true</c> to enable them; <c>false</c> to enable none.
        /// </param>
        /// <param name="autoNavigateAfterLogin">
        /// Whether the client library should automatically navigate to a default view after
        /// completing authentication. <c>true</c> to navigate; <c>false</c> to not navigate.
        /// </param>
        /// <param name="obeyOpenExternalSecuritySetting">
        /// Whether the client library should abort external links in attachments e-mails
        /// need to open as per open external link security setting on Web App.
        /// <c>true</c> to enforce link security; <c>false</c> to always allow preview.
        /// </param>
        /// <param name="enforceDeviceSecurity">
        /// Whether to enforce device security. 
        /// <c>true</c> to enforce device security; <c>false</c> to disable security.
        /// </param>
        public AppConfig([CheckNull] string oAuthClientId,
                         [CheckNull] string oAuthClientSecret,
                         bool supportsConnectors = true,
                         bool autoNavigateAfterLogin = true,
                         bool obeyOpenExternalSecuritySetting = true,
                         bool enforceDeviceSecurity = true)
        {
            // The [CheckNull] parameters are guarded by NullGuardEx, so this body assumes both
            // credential strings are non-null.
            this.OAuthClientId = oAuthClientId;
            this.OAuthClientSecret = oAuthClientSecret;
            this.AutoNavigateAfterLogin = autoNavigateAfterLogin;
            // true gives exactly the two groups { "c-cifs", "c-sp" }. false gives an empty array,
            // never null, so SupportsConnectors reads false.
            this.SupportedConnectors = supportsConnectors
                                           ? new[] { ConnectorGroups.NetworkShares, ConnectorGroups.SharePoint }
                                           : new string[0];

            // Both security flags default to true, so callers must opt out explicitly to relax
            // them.
            ObeyOpenExternalSecuritySetting = obeyOpenExternalSecuritySetting;
            EnforceDeviceSecurity = enforceDeviceSecurity;
        }

        /// <summary>
        /// Creates a new <c>AppConfig</c> instance.
        /// </summary>
        /// <param name="oAuthClientId">
        /// The OAuth client ID associated with the plug-in. This value can be obtained
        /// through the MeldaRix API web site.
        /// </param>
        /// <param name="oAuthClientSecret">
        /// The OAuth client secret associated with the plug-in. This value can be obtained
        /// through the MeldaRix API web site.
        /// </param>
        /// <param name="supportedConnectors">
        /// The list of connectors that the plugin should support all connectors enabled in the
        /// MeldaRix Web App.
        /// </param>
        /// <param name="autoNavigateAfterLogin">
        /// Whether the client library should automatically navigate to a default view after
        /// completing authentication. <c>true</c> to navigate; <c>false</c> to not navigate.
        /// </param>
        /// <param name="obeyOpenExternalSecuritySetting">
        /// Whether the client library should abort external links in attachments e-mails
        /// need to open as per open external link security setting on Web App.
        /// <c>true</c> to enforce link security; <c>false</c> to always allow preview.
        /// </param>
        /// <param name="enforceDeviceSecurity">
        /// Whether to enforce device security.
        /// <c>true</c> to enforce device security; <c>false</c> to disable security.
        /// </param>
        public AppConfig([CheckNull] string oAuthClientId,
                         [CheckNull] string oAuthClientSecret,
                         IEnumerable<string> supportedConnectors,
                         bool autoNavigateAfterLogin = true,
                         bool obeyOpenExternalSecuritySetting = true,
                         bool enforceDeviceSecurity = true)
        {
            // Same null rule for the credentials as the other constructor.
            this.OAuthClientId = oAuthClientId;
            this.OAuthClientSecret = oAuthClientSecret;
            this.AutoNavigateAfterLogin = autoNavigateAfterLogin;
            // A null sequence is accepted and treated as "no connectors". ToArray copies the
            // sequence, so later changes to the caller's collection do not reach this config.
            // Duplicates and unknown IDs are kept as given.
            this.SupportedConnectors = supportedConnectors == null
                                           ? new string[0]
                                           : supportedConnectors.ToArray();
            ObeyOpenExternalSecuritySetting = obeyOpenExternalSecuritySetting;
            EnforceDeviceSecurity = enforceDeviceSecurity;
        }

        /// <summary>
        /// The OAuth client ID associated with the plug-in. This value can be obtained
        /// through the MeldaRix API web site.
        /// </summary>
        public string OAuthClientId { get; }

        /// <summary>
        /// The OAuth client secret associated with the plug-in. This value can be obtained
        /// through the MeldaRix API web site.
        /// </summary>
        public string OAuthClientSecret { get; }

        /// <summary>
        /// Whether at least one connector is supported.
        /// </summary>
        public bool SupportsConnectors
        {
            get
            {
                // Neither constructor leaves SupportedConnectors null, so in practice this is true
                // only when at least one ID was supplied.
                return !this.SupportedConnectors.IsNullOrEmpty();
            }
        }

        /// <summary>
        /// The list of connectors that the plugin should support all connectors
        /// enabled in the MeldaRix Web App.
        /// </summary>
        public string[] SupportedConnectors { get; }

        /// <summary>
        /// Whether the client library should automatically navigate to a default view after
        /// completing authentication. <c>true</c> to navigate; <c>false</c> to not navigate.
        /// </summary>
        public bool AutoNavigateAfterLogin { get; }

        /// <summary>
        /// Controls whether the SDK aborts opening external links in attachment e-mails
        /// as per open external link security by Admin on web app.
        /// <c>true</c> enforce link security; <c>false</c> to always allow preview.
        /// </summary>
        public bool ObeyOpenExternalSecuritySetting { get; }

        /// <summary>
        /// Whether to enforce device security. 
        /// <c>true</c> to enforce device security; <c>false</c> to disable security.
        /// </summary>
        public bool EnforceDeviceSecurity { get; }
        
        /// <summary>
        /// Controls whether or not the SDK uses the captured context (i.e. run logic on UI thread).
        /// </summary>
        public static bool ContinueOnCapturedContext { get; set; }

        /// <summary>
        /// Controls whether or not the SharePoint app saves the file box expiration options per user (i.e. out of the box, in the web app a user can set the expiration settings 
        /// for a file box and every time a user selects a file box the expiration settings are reloaded). The value defaults to <c>False</c> and has to be set at launch of the app.
        /// </summary>
        public static bool SaveFileBoxExpirationOptions { get; set; }

        /// <summary>
        /// Whether the application supports multiple accounts
        /// </summary>
        public bool SupportsMultipleAccounts { get; set; }

        /// <summary>
        /// Whether the app runs on .NET Core. The value is also passed on to the API client configuration.
        /// </summary>
        public static bool IsNetCore
        {
            get
            {
                return isNetCore;
            }
            set
            {
                // Pushes the same flag to the API client's static Configuration.IsNetCore through
                // reflection. If that property is not found, the ?. skips the call and only the
                // local field changes. The forward happens first, so if SetValue throws, the local
                // value stays as it was.
                typeof(Configuration).GetRuntimeProperties().FirstOrDefault(i => i.Name == nameof(IsNetCore))?.SetValue(null, value);

                // Process-wide static value, shared by every AppConfig instance.
                isNetCore = value;
            }
        }

        /// <summary>
        /// Backing field for IsNetCore. Defaults to false until set.
        /// </summary>
        private static bool isNetCore;
    }
}
