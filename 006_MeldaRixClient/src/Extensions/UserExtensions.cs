/*
 * Extension methods on User that create, read, re-protect and delete a per-user encryption key and
 * salt, kept as protected settings whose names are the user's Id followed by a fixed suffix. The
 * Try methods create a value only when reading it back gives null, and the Generate methods fill
 * 256 random bytes and protect them through the user's EncryptionProvider. UpdateKeys reads the
 * key and salt before switching the provider's entropy to a new PIN, then protects them again and
 * saves. ClearKeys removes every setting whose name starts with the user's Id.
 */
using System.Collections.Generic;
using System.Linq;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Services;
using MeldaRix.Client.Sync.Services;
using MeldaRix.Client.ViewModels;

namespace MeldaRix.Client.Extensions
{
    public static class UserExtensions
    {
        /// <summary>
        /// Suffix joined to the user's Id to form the setting name, so Id "42" gives
        /// "42EncryptionKey"; UpdateKeys matches the stripped name against this constant.
        /// </summary>
        const string EncryptionKeySettings = "EncryptionKey";
        const string EncryptionSaltSettings = "EncryptionSalt";

        public static void TryGenerateEncryptionKey(this User user, ICryptoService cryptoService)
        {
            // A null result is taken to mean no key is stored, so an existing key is never
            // overwritten here.
            if (EncryptionProvider.Instance(user.Id).UnprotectSettings(user.Id + EncryptionKeySettings) == null)
            {
                user.GenerateEncryptionKey(cryptoService);
            }
        }

        public static void GenerateEncryptionKey(this User user, ICryptoService cryptoService)
        {
            // Always 256 bytes, filled in place by the crypto service before being protected.
            var key = new byte[256];
            cryptoService.GetRandomBytes(key);
            EncryptionProvider.Instance(user.Id).ProtectSettings(user.Id + EncryptionKeySettings, key);
        }

        public static void TryGenerateEncryptionSalt(this User user, ICryptoService cryptoService)
        {
            // Same null check as for the key, applied to the salt setting name.
            if (EncryptionProvider.Instance(user.Id).UnprotectSettings(user.Id + EncryptionSaltSettings) == null)
            {
                user.GenerateEncryptionSalt(cryptoService);
            }
        }

        public static void GenerateEncryptionSalt(this User user, ICryptoService cryptoService)
        {
            var salt = new byte[256];
            cryptoService.GetRandomBytes(salt);
            EncryptionProvider.Instance(user.Id).ProtectSettings(user.Id + EncryptionSaltSettings, salt);
        }

        public static byte[] GetEncryptionKey(this User user)
        {
            var key = user.Id + EncryptionKeySettings;
            // Returns whatever the provider gives back, including null when nothing has been
            // generated yet.
            return EncryptionProvider.Instance(user.Id).UnprotectSettings(key);
        }

        public static byte[] GetEncryptionSalt(this User user)
        {
            var key = user.Id + EncryptionSaltSettings;
            return EncryptionProvider.Instance(user.Id).UnprotectSettings(key);
        }
    

/// <summary>
/// Update keys because user PIN has changed
/// </summary>
public static void UpdateKeys(this User user, string newPin)
{
    var encryptionProvider = EncryptionProvider.Instance(user.Id);
    var settingsProvider = ServiceLocator.Current.GetInstance<ISettingsProvider>();
    // Keeps only settings that start with the Id and strips the Id out, leaving the suffix to
    // compare with the constants.
    var protectedItems = settingsProvider.Keys.Where(x => x.StartsWith(user.Id)).Select(x => x.Replace(user.Id, string.Empty));
    var protectedValues = new Dictionary<string, byte[]>();

    foreach (var item in protectedItems)
    {
        // get unprotected value 
        byte[] valueBytes;
        // Only the key and salt are read back; any other setting for this user gets null and is
        // not protected again.
        switch (item)
        {
            case EncryptionKeySettings:
                valueBytes = user.GetEncryptionKey();
                break;
            case EncryptionSaltSettings:
                valueBytes = user.GetEncryptionSalt();
                break;

            default:
                valueBytes = null;
                break;
        }

        if (valueBytes != null)
        {
            protectedValues[user.Id + item] = valueBytes;
        }
    }

    // The values must already be read at this point, while the previous entropy still applies;
    // after this call they are protected with the new PIN.
    encryptionProvider.SetUserEntropy(newPin);

    // re-encrypt the protected values with the new PIN
    if (protectedValues.Count > 0)
    {
        foreach (var item in protectedValues)
        {
            encryptionProvider.ProtectSettings(item.Key, item.Value);
        }

        settingsProvider.Save();
    }

}

public static void ClearKeys(this User user)
{
    var settingsProvider = ServiceLocator.Current.GetInstance<ISettingsProvider>();
    // ToList copies the names first, so the loop does not enumerate Keys while removing from it.
    var protectedItems = settingsProvider.Keys.Where(x => x.StartsWith(user.Id)).Select(x => x.Replace(user.Id, string.Empty)).ToList();
    foreach (var item in protectedItems)
    {
        // The Id is added back to rebuild the full setting name that was stripped above.
        settingsProvider.Remove(user.Id + item);
    }

    settingsProvider.Save();
}

}
}
