/*
 * Stores and reads protected settings by string key, either as raw bytes or as typed values, and
 * SetUserEntropy supplies extra entropy.
 */
namespace MeldaRix.Client.Services
{
    public interface IEncryptionProvider
    {
        byte[] UnprotectSettings(string key);

        T UnprotectSettings<T>(string key);

        void ProtectSettings(string key, byte[] bytes);

        void ProtectSettings<T>(string key, T value);

        void SetUserEntropy(string additionalEntropy);
    }
}
