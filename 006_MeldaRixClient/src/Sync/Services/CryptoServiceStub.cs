/*
 * Pass-through ICryptoService: Protect and Unprotect return the array they are given unchanged,
 * and entropy is ignored.
 */
using MeldaRix.Client.Services;
namespace MeldaRix.Client.Sync.Services
{
    public class CryptoServiceStub : ICryptoService
    {
        #region ICryptoService Members
        public byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy)
        {
            return encryptedData;
        }

        public object Protect(byte[] userData, byte[] optionalEntropy)
        {
            return userData;
        }

        /// <summary>
        /// The buffer keeps whatever bytes it already held.
        /// </summary>
        public void GetRandomBytes(byte[] data)
        {
        }

        #endregion
    }
}
