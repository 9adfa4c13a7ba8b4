/*
 * Pass-through ICryptoStreamService: both methods ignore the password and salt and return the
 * source stream itself, so data passes unencrypted.
 */
using System.IO;
using MeldaRix.Client.Services;

namespace MeldaRix.Client.Sync.Services
{
    public class CryptoStreamServiceStub : ICryptoStreamService
    {
        #region ICryptoStreamService Members

        public Stream CreateWritableEncryptionStream(Stream sourceStream, byte[] password, byte[] salt)
        {
            // The returned object is the source, so disposing it disposes the caller's stream.
            return sourceStream;
        }

        public Stream CreateReadableEncryptionStream(Stream sourceStream, byte[] password, byte[] salt)
        {
            return sourceStream;
        }

        #endregion
    }
}
