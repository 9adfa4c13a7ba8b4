/*
 * Holds proxy options and turns them into an IWebProxy, either from values the caller sets or from
 * the Internet Settings policy key in the Windows registry. LoadFromPolicy overwrites every option
 * from that key. GetProxyFromSavedConfig runs it before GetProxyFromCurrentConfig so the proxy
 * reflects the registry; when no key exists, the options already set are used unchanged.
 * GetProxyFromCurrentConfig prefers an explicit server address, falls back to the system proxy
 * when any of the IE, auto-detect or script flags is set, and otherwise returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace JalvaRa.Network
{
    /// <summary>
    /// Proxy settings and the IWebProxy built from them.
    /// </summary>
    public class ProxyConfiguration
    {
        public const string PolicyKeyPath = @"Software\Policies\Microsoft\Windows\CurrentVersion\Internet Settings";

        public bool UseIESettings { get; set; }
        public bool AutoDetect { get; set; }
        public bool UseAutoConfigurationScript { get; set; }
        public string AutoConfigurationScriptLocation { get; set; }
        public bool UseProxyServer { get; set; }
        public string ProxyServerAddress { get; set; }
        public bool BypassProxyOnLocalAddresses { get; set; }
        public List<string> BypassProxyForAddresses { get; set; }
        public bool UseCurrentUser { get; set; }
        public NetworkCredential ProxyCredentials { get; set; }

        public ProxyConfiguration()
        {
            // Starts empty so a new instance builds a proxy with no bypass patterns.
            BypassProxyForAddresses = new List<string>();
        }

        public IWebProxy GetProxyFromCurrentConfig()
        {
            // With UseCurrentUser false and ProxyCredentials unset, creds is null and the
            // credentials step below is skipped.
            ICredentials creds = UseCurrentUser ? CredentialCache.DefaultCredentials : ProxyCredentials;
            IWebProxy proxy = null;
            // A blank address skips this branch even when UseProxyServer is true. Each bypass
            // entry is regex-escaped and its escaped asterisk turned into .*, so "*.corp" becomes
            // "\*\.corp" and then ".*\.corp".
            if (UseProxyServer && !string.IsNullOrWhiteSpace(ProxyServerAddress))
                proxy = new WebProxy(ProxyServerAddress, BypassProxyOnLocalAddresses, (BypassProxyForAddresses ?? new List<string>()).Select(a => Regex.Escape(a).Replace(@"\*", ".*")).ToArray());
            else if (UseIESettings || AutoDetect || UseAutoConfigurationScript)
                proxy = WebRequest.GetSystemWebProxy();
            if (proxy != null && creds != null)
                proxy.Credentials = creds;
            return proxy;
        }

        public IWebProxy GetProxyFromSavedConfig()
        {
            // The bool result is ignored, so a missing policy key leaves the current options in
            // force.
            LoadFromPolicy();
            return GetProxyFromCurrentConfig();
        }

        /// <summary>
        /// Reads the Internet Settings policy key (HKLM first, then HKCU); returns false when neither exists.
        /// </summary>
        public bool LoadFromPolicy()
        {
            // HKLM wins: HKCU is opened only when the machine-wide key is absent, and both values
            // are never merged.
            using (var key = Registry.LocalMachine.OpenSubKey(PolicyKeyPath) ?? Registry.CurrentUser.OpenSubKey(PolicyKeyPath))
            {
                if (key == null)
                    return false;
                string server = key.GetValue("ProxyServer") as string, script = key.GetValue("AutoConfigURL") as string;
                // A nonzero ProxyEnable alone is not enough; a blank ProxyServer keeps the
                // explicit-proxy branch off.
                UseProxyServer = Convert.ToInt32(key.GetValue("ProxyEnable", 0)) != 0 && !string.IsNullOrWhiteSpace(server);
                ProxyServerAddress = server ?? string.Empty;
                AutoDetect = Convert.ToInt32(key.GetValue("AutoDetect", 0)) != 0;
                UseAutoConfigurationScript = !string.IsNullOrWhiteSpace(script);
                AutoConfigurationScriptLocation = script ?? string.Empty;
                // ProxyOverride "<local>; *.corp" splits and trims to ["<local>", "*.corp"].
                var bypass = ((key.GetValue("ProxyOverride") as string) ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(b => b.Trim()).ToList();
                // Remove returns true when "<local>" was present, setting the local-bypass flag
                // and leaving ["*.corp"] as the pattern list.
                BypassProxyOnLocalAddresses = bypass.Remove("<local>");
                BypassProxyForAddresses = bypass;
                // Set only when no other mode applies, so GetProxyFromCurrentConfig still reaches
                // the system proxy in that case.
                UseIESettings = !UseProxyServer && !AutoDetect && !UseAutoConfigurationScript;
                return true;
            }
        }
    }
}
