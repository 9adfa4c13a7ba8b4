/*
 * Reads and writes proxy settings to a file under the common application data folder, and exposes
 * a lazily imported proxy built from that file. Export turns a ProxyConfiguration into a
 * ProxySettingsDto and serializes it to JSON. The JSON is then either protected with a
 * ProtectedDataProvider or encoded as UTF-16 bytes, and import reverses those steps to rebuild a
 * ProxyConfiguration. ImportedProxy caches its result in two static fields, so once the file has
 * been found it is read at most once per process. Reading and writing must make the same protector
 * choice for the bytes to decode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using JalvaRa.Network;

namespace MeldaRix.Lorroro
{
    public static class ProxyHelpers
    {
        #region Static Members

        /// <summary>
        /// Set once a file has been found and an import has started. Together with _importedProxy,
        /// it stops later gets from reading the file again, even when the import produced a null
        /// proxy.
        /// </summary>
        private static bool _proxyImportAlreadyAttempted;
        /// <summary>
        /// The proxy built from the exported file, or null when there is no file or the import
        /// produced none.
        /// </summary>
        private static IWebProxy _importedProxy;

        #endregion


        #region Public Members


        public static string GetDefaultProxyExportFilePath()
        {
            // SpecialFolderOption.Create creates only the common application data folder itself if
            // it is missing. The three nested folders below it are not created here, so
            // File.WriteAllBytes in ExportProxySettings needs them to exist already.
            var apppath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.Create),
                "Obrotro\\MeldaRix\\User Management Tool", "proxy.config");

            return apppath;
        }

        public static bool ProxyExportFileExists(string filepath = null)
        {
            // A null path falls back to the default export location; an empty string is passed
            // through to File.Exists, which returns false for it.
            if (filepath == null)
            {
                filepath = GetDefaultProxyExportFilePath();
            }

            return File.Exists(filepath);
        }


        public static IWebProxy ImportedProxy
        {
            get
            {
                // Cached result: if a proxy was found earlier, or an import was already attempted,
                // the getter returns without touching the file again.
                if (_importedProxy != null || _proxyImportAlreadyAttempted)
                {
                    return _importedProxy;
                }

                Trace.WriteLine("ImportedProxy_Get:  ");
                Trace.Indent();

                if (ProxyExportFileExists())
                {
                    // The flag is set before importing, so if ImportProxySettings throws, later
                    // gets return null instead of retrying the import.
                    _proxyImportAlreadyAttempted = true;
                    Trace.WriteLine("Found exported proxy settings at:  " + GetDefaultProxyExportFilePath());

                    // Import always uses the configured protector, so the file has to have been
                    // exported with a matching provider.
                    var prov = Configuration.GetProtectedDataProvider();

                    _importedProxy = ImportProxySettings(null, prov).GetProxyFromCurrentConfig();

                    if (_importedProxy == null)
                    {
                        Trace.WriteLine("!! Attempted to retrieve proxy from exported config file - but the resulting proxy was NULL");
                    }
                    else
                    {
                        Trace.WriteLine("Retrieved proxy settings from file.");
                    }
                }
                else
                {
                    // With no file, the flag stays false and every later get checks for the file
                    // again, so a file created after startup is picked up on the next access.
                    _importedProxy = null;
                    _proxyImportAlreadyAttempted = false;
                }

                Trace.Unindent();

                return _importedProxy;
            }
        }
        
        #endregion


        #region Import/Export
        
        /// <summary>
        /// A flat, serializable copy of a ProxyConfiguration, including its proxy credentials, in
        /// the shape that is written to JSON.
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
            public string[] BypassProxyForAddresses { get; set; }
            public bool UseCurrentUser { get; set; }
            public string UserName { get; set; }
            public string UserDomain { get; set; }
            public string Password { get; set; }

            public ProxySettingsDto(ProxyConfiguration sourceConfig)
            {
                // Json.NET builds this type through its only constructor and passes null for
                // sourceConfig when deserializing. Returning early here lets the properties be
                // filled from the JSON afterwards.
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
                // ToArray copies the bypass list into a new array, and a null list becomes an
                // empty array rather than null.
                this.BypassProxyForAddresses = sourceConfig.BypassProxyForAddresses == null ? new string[0] : sourceConfig.BypassProxyForAddresses.ToArray();
                this.UseCurrentUser = sourceConfig.UseCurrentUser;

                // Null credentials become three empty strings rather than nulls in the JSON
                // output.
                if (sourceConfig.ProxyCredentials == null)
                {
                    this.UserName = string.Empty;
                    this.UserDomain = string.Empty;
                    this.Password = string.Empty;
                }
                else
                {
                    this.UserName = sourceConfig.ProxyCredentials.UserName;
                    this.UserDomain = sourceConfig.ProxyCredentials.Domain;
                    this.Password = sourceConfig.ProxyCredentials.Password;
                }
            }

            public ProxyConfiguration ToProxyConfig()
            {
                ProxyConfiguration ret = new ProxyConfiguration();
                ret.UseIESettings = this.UseIESettings;
                ret.AutoDetect = this.AutoDetect;
                ret.UseAutoConfigurationScript = this.UseAutoConfigurationScript;
                ret.AutoConfigurationScriptLocation = this.AutoConfigurationScriptLocation ?? string.Empty;
                ret.UseProxyServer = this.UseProxyServer;
                ret.ProxyServerAddress = this.ProxyServerAddress ?? string.Empty;
                ret.BypassProxyOnLocalAddresses = this.BypassProxyOnLocalAddresses;
                ret.BypassProxyForAddresses = new List<string>(this.BypassProxyForAddresses ?? new string[0]);
                ret.UseCurrentUser = this.UseCurrentUser;

                // A blank domain selects the two-argument NetworkCredential constructor; otherwise
                // the domain is passed through. Credentials are always set, even when every field
                // is empty.
                if (string.IsNullOrWhiteSpace(this.UserDomain))
                {
                    ret.ProxyCredentials = new NetworkCredential(UserName ?? string.Empty, Password ?? string.Empty);
                }
                else
                {
                    ret.ProxyCredentials = new NetworkCredential(UserName ?? string.Empty, Password ?? string.Empty, UserDomain);
                }

                return ret;
            }


        }



        /// <summary>
        /// Produces the bytes that ExportProxySettings writes: protected output when a protector is
        /// given, otherwise the JSON as UTF-16 (Encoding.Unicode) bytes.
        /// </summary>
        public static byte[] SerializeProxySettings(this ProxyConfiguration proxyConfig, ProtectedDataProvider protector = null)
        {
            if (proxyConfig == null)
            {
                throw new ArgumentNullException("proxyConfig");
            }


            var dto = new ProxySettingsDto(proxyConfig);

            string serialized = JsonConvert.SerializeObject(dto);

            if (protector != null)
            {
                return protector.Protect(serialized);
            }
            else
            {
                return System.Text.Encoding.Unicode.GetBytes(serialized);
            }
        }

        public static ProxyConfiguration DeserializeProxySettings(byte[] serialized, ProtectedDataProvider protector = null)
        {
            if (serialized == null)
            {
                throw new ArgumentNullException("serialized");
            }


            string dto;
            // Mirrors SerializeProxySettings: bytes made with a protector need the same provider
            // here, and unprotected bytes are read back as UTF-16.
            if (protector != null)
            {
                dto = protector.UnProtect(serialized);
            }
            else
            {
                dto = System.Text.Encoding.Unicode.GetString(serialized);
            }

            ProxySettingsDto proxydto = JsonConvert.DeserializeObject<ProxySettingsDto>(dto);

            return proxydto.ToProxyConfig();

        }



        public static void ExportProxySettings(this ProxyConfiguration proxyConfig, string filepath = null, ProtectedDataProvider protector = null)
        {
            if (proxyConfig == null)
            {
                throw new ArgumentNullException("proxyConfig");
            }

            if (filepath == null)
            {
                filepath = GetDefaultProxyExportFilePath();
            }


            byte[] serialized = SerializeProxySettings(proxyConfig, protector);

            // Overwrites any existing file at the path.
            File.WriteAllBytes(filepath, serialized);
        }
        public static ProxyConfiguration ImportProxySettings(string filepath = null, ProtectedDataProvider protector = null)
        {
            if (filepath == null)
            {
                filepath = GetDefaultProxyExportFilePath();
            }

            // Throws if the file is missing; ImportedProxy checks ProxyExportFileExists first to
            // avoid that.
            byte[] serialized = File.ReadAllBytes(filepath);

            return DeserializeProxySettings(serialized, protector);
        }

        #endregion
    }
}
