/*
 * Produces cryptographically random bytes from one shared generator, and converts bytes to and
 * from URL-safe token text.
 */
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace MeldaRix
{
    public static class RandomNumberGenerator
    {
        private static readonly RNGCryptoServiceProvider _RNG = new RNGCryptoServiceProvider();

        public static byte[] GetRandom(int byteCount)
        {
            var buffer = new byte[byteCount];

            _RNG.GetBytes(buffer);

            return buffer;
        }

        /// <summary>
        /// A byteCount of zero gives an empty buffer and so a null result; 16 bytes give 22 Base64
        /// characters plus one padding-count digit.
        /// </summary>
        public static string GetRandomString(int byteCount)
        {
            return UrlTokenEncodeBytes(GetRandom(byteCount));
        }

        public static string UrlTokenEncodeBytes(this byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            return HttpServerUtility.UrlTokenEncode(bytes);
        }

        /// <summary>
        /// Null or empty text returns null instead of reaching the decoder.
        /// </summary>
        public static byte[] UrlTokenDecodeString(this string theString)
        {
            if (string.IsNullOrEmpty(theString))
            {
                return null;
            }

            return HttpServerUtility.UrlTokenDecode(theString);
        }
    }
}
