/*
 * Wraps a source stream for encrypted writing or reading, keyed by password and salt bytes.
 */
namespace MeldaRix.Client.Sync.Services
{
    using System.IO;

    public interface ICryptoStreamService
    {
        Stream CreateWritableEncryptionStream(Stream sourceStream, byte[] password, byte[] salt);

        Stream CreateReadableEncryptionStream(Stream sourceStream, byte[] password, byte[] salt);
    }
}
