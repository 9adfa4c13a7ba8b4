namespace MeldaRix.Client.Windows.Umt.Core
{
	using Lorroro;

	using System;
	using System.Security;
	using System.Security.Cryptography;
	using System.Text;

	/// <summary>
	/// Encrypts and decrypts strings on the same machine where encrypted.
	/// </summary>
	public sealed class ProtectedDataProvider : IDisposable
	{
		/// <summary>
		/// Additional entropy used for protection.
		/// </summary>
		private readonly byte[] entropy;

		/// <summary>
		/// Initializes a new instance of the <see cref="ProtectedDataProvider"/> class.
		/// </summary>
		/// <param name="entropy">
		/// The entropy.
		/// </param>
		public ProtectedDataProvider(byte[] entropy)
		{
			this.entropy = entropy;
		}

		/// <summary>
		/// Encrypts a value .
		/// </summary>
		/// <param name="value">
		/// Value to be encrypted.
		/// </param>
		/// <returns>
		/// The encrypted value.
		/// </returns>
		public byte[] Protect(string value)
		{
			// Null becomes an empty array, which the UnProtect methods map back to null.
			if (value == null)
			{
				return new byte[0];
			}

			var bytes = Encoding.Unicode.GetBytes(value);
			// An empty string also produces zero bytes and so throws here, unlike null.
			if (bytes.Length < 1)
			{
				throw new Exception("Failed to get bytes from string.");
			}

			// LocalMachine scope means any account on this machine can decrypt, but another
			// machine cannot; the same entropy is needed to decrypt.
			return ProtectedData.Protect(bytes, this.entropy, DataProtectionScope.LocalMachine);
		}

		/// <summary>
		/// Encrypts a value .
		/// </summary>
		/// <param name="value">
		/// Value to be encrypted.
		/// </param>
		/// <returns>
		/// The encrypted value.
		/// </returns>
		public byte[] Protect(SecureString value)
		{
			// An empty secure string is stored as an empty array, so it reads back as null rather
			// than "".
			if (value == null || value.Length < 1)
			{
				return new byte[0];
			}

			return this.Protect(value.GetInsecureString());
		}

		/// <summary>
		/// Decrypts a secured string.
		/// </summary>
		/// <param name="value">
		/// property to decrypt.
		/// </param>
		/// <returns>
		/// Property value or null.
		/// </returns>
		public SecureString UnProtectSecure(byte[] value)
		{
			if (value == null || value.Length == 0)
			{
				return null;
			}

			byte[] bytes = null;
			char[] chars = null;

			try
			{
				bytes = ProtectedData.Unprotect(value, this.entropy, DataProtectionScope.LocalMachine);
				chars = Encoding.Unicode.GetChars(bytes);

				SecureString secure;
				// Builds the SecureString straight from the char buffer so no managed string copy
				// of the secret is created.
				unsafe
				{
					fixed (char* c = chars)
					{
						secure = new SecureString(c, chars.Length);
					}
				}

				secure.MakeReadOnly();
				return secure;
			}
			finally
			{
				// Plaintext buffers are wiped whether decryption succeeded or threw.
				if (bytes != null)
				{
					Array.Clear(bytes, 0, bytes.Length);
				}

				if (chars != null)
				{
					Array.Clear(chars, 0, chars.Length);
				}
			}
		}

		/// <summary>
		/// Decrypts an non secured byte array to string representation.
		/// </summary>
		/// <param name="value">
		/// Data to be decrypted.
		/// </param>
		/// <returns>
		/// Data in string form or null.
		/// </returns>
		public string UnProtect(byte[] value)
		{
			if (value == null || value.Length == 0)
			{
				return null;
			}

			try
			{
				var decrypted = ProtectedData.Unprotect(value, this.entropy, DataProtectionScope.LocalMachine);
				return Encoding.Unicode.GetString(decrypted);
			}
			catch (Exception ex)
			{
				throw new Exception("UnProtect", ex);
			}
		}

		#region IDisposable

		public void Dispose()
		{
		}

		#endregion
	}
}
