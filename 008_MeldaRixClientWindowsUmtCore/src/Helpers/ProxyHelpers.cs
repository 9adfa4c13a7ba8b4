using Newtonsoft.Json;
using JalvaRa.Network;
using System;
using System.Text;

namespace MeldaRix.Client.Windows.Umt.Core.Helpers
{
    public static class ProxyHelpers
    {
        /// <summary>
        /// Without a protector, the JSON is stored as UTF-16 bytes. Deserialize must be given the
        /// same protector choice that was used here.
        /// </summary>
        public static byte[] SerializeProxySettings(this ProxyConfiguration proxyConfig, ProtectedDataProvider protector = null)
        {
            if (proxyConfig == null)
            {
                throw new ArgumentNullException(nameof(proxyConfig));
            }

            var jsonStr = JsonConvert.SerializeObject(new ProxySettingsDto(proxyConfig));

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

            var jsonStr = protector != null
                ? protector.UnProtect(serialized)
                : Encoding.Unicode.GetString(serialized);

            var dto = JsonConvert.DeserializeObject<ProxySettingsDto>(jsonStr);

            // Throws a NullReferenceException if the JSON deserializes to null, for example the
            // text "null".
            return dto.ToProxyConfig();
        }
    }
}
