/*
 * Converts between SecureString and plain string, and copies a SecureString character by
 * character. All three methods take the same static lock. CopySecureString reads its source
 * through GetInsecureString.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace MeldaRix.Lorroro
{
    public static class SecureStringExtensions
    {
        /// <summary>
        /// Shared by all three methods, so only one conversion or copy runs at a time across the
        /// process.
        /// </summary>
        private static readonly object Locky = new object();

        public static string GetInsecureString(this SecureString sec)
        {
            // A null SecureString yields null, not an empty string.
            string insecureValue = null;

            if (sec != null)
            {
                lock (Locky)
                {
                    IntPtr valuePtr = IntPtr.Zero;

                    try
                    {
                        valuePtr = Marshal.SecureStringToGlobalAllocUnicode(sec);
                        insecureValue = Marshal.PtrToStringUni(valuePtr);
                    }
                    finally
                    {
                        // Zeroes and frees the unmanaged Unicode copy even if reading it into a
                        // managed string throws.
                        Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
                    }
                }
            }

            return insecureValue;
        }

        public static SecureString GetSecureStringSafe(this string insecure)
        {
            // Null or empty input gives an empty SecureString rather than null, unlike
            // GetInsecureString.
            var ss = new SecureString();

            if (!string.IsNullOrEmpty(insecure))
            {
                lock (Locky)
                {
                    foreach (char c in insecure)
                    {
                        ss.AppendChar(c);
                    }
                }
            }

            return ss;
        }

        public static SecureString CopySecureString(this SecureString original)
        {
            // A null original yields an empty SecureString.
            var sec = new SecureString();

            if (original != null)
            {
                lock (Locky)
                {
                    // GetInsecureString takes Locky again on the same thread; Monitor locks are
                    // reentrant, so the nested lock does not block.
                    foreach (char c in original.GetInsecureString().ToCharArray())
                    {
                        sec.AppendChar(c);
                    }
                }
            }

            return sec;
        }
    }
}
