/*
 * Protects and unprotects byte data with optional entropy, and fills buffers with random bytes.
 */
namespace MeldaRix.Client.Sync.Services
{
    public interface ICryptoService
    {
        byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy);

        object Protect(byte[] userData, byte[] optionalEntropy);

        /// <summary>
        /// Fills the caller's array in place and returns nothing.
        /// </summary>
        void GetRandomBytes(byte[] data);
    }
}
