using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace MeldaRix
{
    /// <summary>
    /// Helper methods for creating sequences of bits
    /// </summary>
    public static class RandomNumberGenerator
    {
        /// <summary>
        /// Generate a random set of bytes
        /// </summary>
        /// <param name="byteCount">Specify how many bytes</param>
        /// <returns>The number of bytes requested</returns>
        public static byte[] GetRandom(int byteCount)
        {
            // The array length equals byteCount, so zero yields an empty array and a negative
            // count throws before any random bytes are drawn.
            var bytes = new byte[byteCount];
            RandomNumberGen.GetBytes(bytes);
            return bytes;
        }
        /// <summary>
        /// Generate a url safe string (based on base64) containing a number of random bytes
        /// </summary>
        /// <param name="byteCount">Specify how many bytes worth of randomness to use.</param>
        /// <returns></returns>
        public static string GetRandomString(int byteCount)
        {
            // With zero bytes the encoder receives an empty array and this returns null rather
            // than an empty string.
            return UrlTokenEncodeBytes(GetRandom(byteCount));
        }

        /// <summary>
        /// Encode a string such that it is url safe
        /// </summary>
        /// <param name="bytes">Source bytes to convert to url safe string</param>
        /// <returns>A string version of base64 that is url safe</returns>
        public static string UrlTokenEncodeBytes(this byte[] bytes)
        {
            // Null and empty input both give null, so callers must handle null instead of an empty
            // token.
            if (bytes == null || bytes.Length < 1)
            {
                return null;
            }
            // UrlTokenEncode uses '-' and '_' in place of '+' and '/', and replaces the padding
            // with a trailing digit giving the pad count.
            return HttpServerUtility.UrlTokenEncode(bytes);
        }

        /// <summary>
        /// Decode a url safe string into a byte string
        /// </summary>
        /// <param name="theString">The url safe base64 encoded string to decode</param>
        /// <returns></returns>
        public static byte[] UrlTokenDecodeString(this string theString)
        {
            // Null and empty strings both decode to null, mirroring the encoder.
            if (string.IsNullOrEmpty(theString))
            {
                return null;
            }
            return HttpServerUtility.UrlTokenDecode(theString);
        }

        /// <summary>
        /// One shared cryptographic generator serves every call; GetBytes fills the whole buffer
        /// each time.
        /// </summary>
        static readonly RNGCryptoServiceProvider RandomNumberGen = new RNGCryptoServiceProvider();
    }
}
