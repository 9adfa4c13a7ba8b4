/*
 * Converts between SecureString and plain strings. Every copy runs under one shared static lock,
 * so the three methods never copy at the same time across threads. .NET locks are reentrant, so
 * CopySecureString can call GetInsecureString while already holding the lock.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace MeldaRix.Lorroro
{
    public static class OtherExtensions
    {
        private static readonly object _locky = new object();

        public static string GetInsecureString(this SecureString sec)
        {
            if (sec == null) { return null; }
            lock (_locky)
            {
                IntPtr ptr = IntPtr.Zero;
                try
                {
                    ptr = Marshal.SecureStringToGlobalAllocUnicode(sec);
                    return Marshal.PtrToStringUni(ptr);
                }
                finally
                {
                    // Runs even if reading the string throws, zeroing and releasing the unmanaged
                    // copy of the secret.
                    Marshal.ZeroFreeGlobalAllocUnicode(ptr);
                }
            }
        }

        public static SecureString GetSecureStringSafe(this string insecure)
        {
            // Null or empty input gives an empty SecureString, never null, unlike
            // GetInsecureString, which maps null to null.
            if (string.IsNullOrEmpty(insecure)) { return new SecureString(); }
            var ss = new SecureString();
            lock (_locky)
            {
                foreach (var c in insecure) { ss.AppendChar(c); }
            }
            return ss;
        }

        public static SecureString CopySecureString(this SecureString original)
        {
            var ss = new SecureString();
            if (original != null)
            {
                lock (_locky)
                {
                    foreach (var c in original.GetInsecureString().ToCharArray()) { ss.AppendChar(c); }
                }
            }
            return ss;
        }

    }
}
