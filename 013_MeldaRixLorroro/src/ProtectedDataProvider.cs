namespace MeldaRix.Lorroro
{
	using System;
	using System.Security;
	using System.Security.Cryptography;
	using System.Linq;
	using System.Text;

	/// <summary>
	/// This class stores similar sensitive information in a format for consumption
	/// exclusively on this machine. Data saved to files should be protected with 
	/// this class to help ensure that these types of information cannot be read from a
	/// file on any machine other than this one.
	/// It is not compatible for moving to another machine.
	/// </summary>
	public sealed class ProtectedDataProvider : IDisposable
	{
		#region   "▪PRIVATE▪"

		/// <summary>
		/// Extra entropy mixed into every Protect and Unprotect call; data protected with one
		/// entropy value cannot be unprotected with another.
		/// </summary>
		private readonly byte[] _entropy;

		#endregion
		#region   "▪PUBLIC INTERFACE▪"

		public ProtectedDataProvider(byte[] entropy)
		{
			_entropy = entropy;
		}

		/// <summary>
		/// Null yields an empty array instead of ciphertext, and the UnProtect methods map an empty
		/// array back to null, so null round-trips.
		/// </summary>
		public byte[] Protect(string value)
		{
			if (value == null)
			{
				return new byte[] { };
			}
			byte[] unprotected = Encoding.Unicode.GetBytes(value);
			// An empty string is rejected with an exception, unlike null.
			if (unprotected.Length < 1)
			{
				throw new Exception("Failed to get bytes from string.");
			}
			// LocalMachine scope binds the data to this machine, so any account on it can
			// unprotect it but other machines cannot.
			return ProtectedData.Protect(unprotected, _entropy, DataProtectionScope.LocalMachine);
		}

		public byte[] Protect(SecureString value)
		{
			// Null or empty yields an empty array, which unprotects to null rather than an empty
			// SecureString.
			if (value == null || value.Length < 1)
			{
				return new byte[] { };
			}
			return Protect(value.GetInsecureString());
		}

		public SecureString UnProtectSecure(byte[] value)
		{
			if (value == null || value.Length == 0)
			{
				return null;
			}
			// Plaintext bytes and chars are cleared in finally so they do not linger after the
			// SecureString is built.
			byte[] unprotected = null;
			char[] unprotchars = null;
			try
			{
				unprotected = ProtectedData.Unprotect(value, _entropy, DataProtectionScope.LocalMachine);
				unprotchars = Encoding.Unicode.GetChars(unprotected);
				SecureString sec;
				unsafe
				{
					fixed (char* para1 = unprotchars)
					{
						sec = new SecureString(para1, unprotchars.Length);
					}
				}
				// Made read-only before being returned, so callers cannot alter the secret.
				sec.MakeReadOnly();
				return sec;
			}
			finally
			{
				if (unprotected != null)
				{
					Array.Clear(unprotected, 0, unprotected.Length);
				}
				if (unprotchars != null)
				{
					Array.Clear(unprotchars, 0, unprotchars.Length);
				}
			}
		}

		public string UnProtect(byte[] value)
		{
			if (value == null || value.Length == 0)
			{
				return null;
			}
			try
			{
				byte[] unprotected = ProtectedData.Unprotect(value, _entropy, DataProtectionScope.LocalMachine);
				return Encoding.Unicode.GetString(unprotected);
			}
			catch (Exception ex)
			{
				// Wraps any failure, including one from data protected on another machine or with
				// other entropy.
				throw new Exception("UnProtect", ex);
			}
		}

		/// <summary>
		/// Pro forma handling of IDisposable.
		/// </summary>
		public void Dispose()
		{
			//  Nothing to do here...
		}

		#endregion
   }
}
