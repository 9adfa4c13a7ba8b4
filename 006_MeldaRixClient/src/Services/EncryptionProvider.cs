/*
 * Encrypts values before they go into the settings store and decrypts them on the way out, passing
 * an entropy array to each ICryptoService protect and unprotect call. The entropy starts as the
 * fixed DpapiEntropy and can be extended per instance by SetUserEntropy, which later calls then
 * use. The generic overloads differ from the byte ones only in wrapping the value in UTF-8 JSON,
 * and each write saves the settings store at once.
 */
using System;
using System.Text;
using MeldaRix.Client.Core.Diagnostics;
using static MeldaRix.Client.Core.Providers;
using Newtonsoft.Json;
using MeldaRix.Client.Sync.Services;
using MeldaRix.Client.ViewModels;

namespace MeldaRix.Client.Services
{
    public class EncryptionProvider : IEncryptionProvider
    {
        private readonly ISettingsProvider settingsProvider;
        private readonly ICryptoService cryptoService;

        // Placeholder entropy bytes; supply the real values at build time.
        private static readonly byte[] DpapiEntropy =
                {
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
                };

        /// <summary>
        /// A value is read back with whatever entropy is current at read time, not the one in use
        /// when it was written.
        /// </summary>
        private byte[] CompositeEntropy { get; set; }
        private byte[] UserEntropy { get; set; }

        public EncryptionProvider()
        {
            CompositeEntropy = DpapiEntropy;
            settingsProvider = ServiceLocator.Current.GetInstance<ISettingsProvider>();
            cryptoService = ServiceLocator.Current.GetInstance<ICryptoService>();
        }

        [Interceptor]
        public static IEncryptionProvider Instance(string userId = "default")
        {
            // Asks the container for the registration keyed by userId, so callers passing no id
            // all request the one keyed default.
            return ServiceLocator.Current.GetInstance<IEncryptionProvider>(userId);
        }

        [Interceptor]
        public byte[] UnprotectSettings(string settingsKey)
        {
            byte[] encryptedbytes;
            // Both a missing key and a stored null give null.
            if (settingsProvider.TryGetValue(settingsKey, out encryptedbytes) && encryptedbytes != null)
            {
                return cryptoService.Unprotect(encryptedbytes, CompositeEntropy);
            }
            return null;
        }

        [Interceptor]
        public T UnprotectSettings<T>(string settingsKey)
        {
            var value = UnprotectSettings(settingsKey);
            if (value == null)
            {
                return default(T);
            }
            string credential = Encoding.UTF8.GetString(value, 0, value.Length);
            return JsonConvert.DeserializeObject<T>(credential);
        }

        [Interceptor]
        public void ProtectSettings(string key, byte[] bytes)
        {
            settingsProvider[key] = cryptoService.Protect(bytes, CompositeEntropy);
            settingsProvider.Save();
        }

        [Interceptor]
        public void ProtectSettings<T>(string key, T value)
        {
            byte[] serializedValue = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
            settingsProvider[key] = cryptoService.Protect(serializedValue, CompositeEntropy);
            settingsProvider.Save();
        }

        [Interceptor]
        public void SetUserEntropy(string additionalEntropy)
        {
            UserEntropy = Encoding.UTF8.GetBytes(additionalEntropy);
            // Appends the user bytes after the fixed entropy rather than replacing it: 32 fixed
            // bytes plus the string ab give 34 bytes, the last two holding a and b. Each call
            // rebuilds from DpapiEntropy, so earlier user entropy is discarded.
            var entropy = new byte[DpapiEntropy.Length + UserEntropy.Length];
            Array.Copy(DpapiEntropy, entropy, DpapiEntropy.Length);
            Array.Copy(UserEntropy, 0, entropy, DpapiEntropy.Length, UserEntropy.Length);
            CompositeEntropy = entropy;
        }
    }
}
