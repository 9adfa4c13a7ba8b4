/*
 * Saves and loads proxy settings as a file under the common application data folder, serialising a
 * DTO to JSON and either protecting it through a ProtectedDataProvider or storing it as UTF-16
 * bytes. ImportedProxy reads that file lazily with the configured protector and keeps the
 * resulting proxy for the rest of the process. Export and import must use the same protector, or
 * none on both sides, for the bytes to read back.
 */
using Newtonsoft.Json;
using JalvaRa.Network;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace MeldaRix.Client.Windows.Umt.Core.Helpers
{
    public static class ProxyHelpers
    {
        /// <summary>
        /// Set just before the import is tried, so an import that throws is not retried and the
        /// property then returns null.
        /// </summary>
        private static bool _proxyImportAlreadyAttempted;
        private static IWebProxy _importedProxy;

        /// <summary>
        /// The Create option makes the common data folder if missing; the subfolders themselves are
        /// not created here.
        /// </summary>
        public static string GetDefaultProxyExportFilePath() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.Create),
            "Obrotro\\MeldaRix\\User Management Tool", "proxy.config");

        public static bool ProxyExportFileExists(string filepath = null) => File.Exists(filepath ?? GetDefaultProxyExportFilePath());

        /// <summary>
        /// The proxy from the exported settings file, read once per process when the file exists.
        /// </summary>
        public static IWebProxy ImportedProxy
        {
            get
            {
                // Returns the cached proxy, or null after a failed attempt, without touching the
                // file again.
                if (_importedProxy != null || _proxyImportAlreadyAttempted)
                {
                    return _importedProxy;
                }

                // When the file is absent nothing is marked as attempted, so a file written later
                // is still picked up on a later access.
                if (ProxyExportFileExists())
                {
                    _proxyImportAlreadyAttempted = true;
                    _importedProxy = ImportProxySettings(null, Configuration.GetProtectedDataProvider()).GetProxyFromCurrentConfig();
                }

                return _importedProxy;
            }
        }

        public static void ExportProxySettings(this ProxyConfiguration proxyConfig, string filepath = null, ProtectedDataProvider protector = null)
        {
            File.WriteAllBytes(filepath ?? GetDefaultProxyExportFilePath(), SerializeProxySettings(proxyConfig, protector));
        }

        public static ProxyConfiguration ImportProxySettings(string filepath = null, ProtectedDataProvider protector = null)
        {
            return DeserializeProxySettings(File.ReadAllBytes(filepath ?? GetDefaultProxyExportFilePath()), protector);
        }

        public static byte[] SerializeProxySettings(this ProxyConfiguration proxyConfig, ProtectedDataProvider protector = null)
        {
            if (proxyConfig == null)
            {
                throw new ArgumentNullException(nameof(proxyConfig));
            }

            var jsonStr = JsonConvert.SerializeObject(new ProxySettingsDto(proxyConfig));

            // Without a protector the JSON is stored as UTF-16 text, which
            // DeserializeProxySettings reverses with the same encoding.
            return protector != null
                ? protector.Protect(jsonStr)
                : Encoding.Unicode.GetBytes(jsonStr);
        }

        public static ProxyConfiguration DeserializeProxySettings(byte[] serialized, ProtectedDataProvider protector = null)
        {
            if (serialized == null)
            {
                throw new ArgumentNullException(nameof(serialized));
            }

            // The same protector choice as at export time is required; mixing the two paths yields
            // unreadable JSON.
            var jsonStr = protector != null
                ? protector.UnProtect(serialized)
                : Encoding.Unicode.GetString(serialized);

            var dto = JsonConvert.DeserializeObject<ProxySettingsDto>(jsonStr);

            return dto.ToProxyConfig();
        }
    }
}
