/*
 * Holds a serializable copy of a ProxyConfiguration, flattening its credential into user name,
 * domain and password strings and its bypass list into an array. The constructor copies from a
 * configuration and ToProxyConfig builds a new one back. Both paths turn null strings and lists
 * into empty ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using JalvaRa.Network;

namespace MeldaRix.Client.Windows.Umt.Core.Helpers
{
    /// <summary>
    /// data transfer object (DTO) representing the <see cref="ProxyConfiguration"/>
    /// </summary>
    [Serializable]
    public class ProxySettingsDto
    {
        public bool UseIESettings { get; set; }
        public bool AutoDetect { get; set; }
        public bool UseAutoConfigurationScript { get; set; }
        public string AutoConfigurationScriptLocation { get; set; }
        
        public bool UseProxyServer { get; set; }
        public string ProxyServerAddress { get; set; }
        public bool BypassProxyOnLocalAddresses { get; set; }
        public string[] BypassProxyForAddresses {get;set;}
        
        public bool UseCurrentUser { get; set; }
        public string UserName { get; set; }
        public string UserDomain { get; set; }
        public string Password { get; set; }
        
        public ProxySettingsDto(ProxyConfiguration sourceConfig)
        {
            // A null source leaves every property at its default: false flags, null strings and a
            // null bypass array.
            if (sourceConfig == null)
            {
                return;
            }
            
            this.UseIESettings = sourceConfig.UseIESettings;
            this.AutoDetect = sourceConfig.AutoDetect;
            this.UseAutoConfigurationScript = sourceConfig.UseAutoConfigurationScript;
            this.AutoConfigurationScriptLocation = sourceConfig.AutoConfigurationScriptLocation ?? string.Empty;
            this.UseProxyServer = sourceConfig.UseProxyServer;
            this.ProxyServerAddress = sourceConfig.ProxyServerAddress ?? string.Empty;
            this.BypassProxyOnLocalAddresses = sourceConfig.BypassProxyOnLocalAddresses;
            // The bypass list is copied into a new array, so later changes to the source list do
            // not reach this object.
            this.BypassProxyForAddresses = sourceConfig.BypassProxyForAddresses == null ? new string[0] : sourceConfig.BypassProxyForAddresses.ToArray();
            this.UseCurrentUser = sourceConfig.UseCurrentUser;
            // Without credentials all three credential strings become empty; with credentials they
            // are copied as given.
            if (sourceConfig.ProxyCredentials == null)
            {
                this.UserName = String.Empty;
                this.UserDomain = String.Empty;
                this.Password = String.Empty;
            }
            else
            {
                this.UserName = sourceConfig.ProxyCredentials.UserName;
                this.UserDomain = sourceConfig.ProxyCredentials.Domain;
                this.Password = sourceConfig.ProxyCredentials.Password;
                
            }
        }

        /// <summary>
        /// Builds a fresh configuration on each call, copying the bypass array into a new list and
        /// treating a null array as empty.
        /// </summary>
        public ProxyConfiguration ToProxyConfig()
        {
            var retval = new ProxyConfiguration();
            retval.UseIESettings = this.UseIESettings;
            retval.AutoDetect = this.AutoDetect;
            retval.UseAutoConfigurationScript = this.UseAutoConfigurationScript;
            retval.AutoConfigurationScriptLocation = this.AutoConfigurationScriptLocation ?? string.Empty;
            retval.UseProxyServer = this.UseProxyServer;
            retval.ProxyServerAddress = this.ProxyServerAddress ?? string.Empty;
            retval.BypassProxyOnLocalAddresses = this.BypassProxyOnLocalAddresses;
            retval.BypassProxyForAddresses = new List<string>(this.BypassProxyForAddresses ?? new string[0]);
            retval.UseCurrentUser = this.UseCurrentUser;
            // A domain that is null, empty or whitespace builds the two-argument credential with
            // no domain; otherwise the domain is passed as the third argument.
            retval.ProxyCredentials = string.IsNullOrWhiteSpace(this.UserDomain)
                                          ? new NetworkCredential(this.UserName ?? string.Empty, this.Password ?? string.Empty)
                                          : new NetworkCredential(this.UserName ?? string.Empty, this.Password ?? string.Empty, this.UserDomain);
            return retval;
        }
    }
}
