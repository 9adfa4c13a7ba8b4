/*
 * Extends the server user with the signed-in user's local profile settings and OAuth token. The
 * copy constructor fills it by serializing the given user to JSON and populating this object from
 * that, so only serializable members carry over. The Effective methods combine admin and user
 * settings into the values actually applied.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Client.Sync.AppModel;

namespace MeldaRix.Client.Windows.WPF
{
    /// <summary>
    /// The signed-in user with its local profile: the server user plus the token and control planes.
    /// </summary>
    public class LocalUser : User, ILocalUser
    {
        public LocalUser() { }

        public LocalUser(User user)
        {
            // Uses a default JSON serializer; with a null user, nothing is copied and every
            // profile field keeps its default.
            Copy(user, JsonSerializer.CreateDefault());
        }

        public long PoisonPillInterval { get; set; }
        public string Subdomain { get; set; }
        public string AppControlPlane { get; set; }
        public string ApiControlPlane { get; set; }
        public PinLockType? AdminPinLockType { get; set; }
        public PinLockType? PinLockType { get; set; }
        public bool? EnableOpenExternal { get; set; }
        public bool? EnableOfflineCache { get; set; }
        public bool? AdminEnableOffilineCache { get; set; }
        public bool? RestrictModifiedDevices { get; set; }
        public string Alias { get; set; }
        public bool IsLocked { get; set; }
        public DateTimeOffset LastTimestamp { get; set; }
        public DateTimeOffset LastLogin { get; set; }
        public bool IsStandalone { get; set; }
        public string OAuthTokenPath { get; set; }
        public string Pin { get; set; }
        public bool CellularSyncEnabled { get; set; }
        public bool CelluarDataTransferEnabled { get; set; }
        public DateTimeOffset? CellularDataNotice { get; set; }
        public bool ExcludeFromSync { get; set; }
        public bool DisabledByUser { get; set; }
        public bool DisabledBySystem { get; set; }
        public bool PromptForPasscode { get; set; }
        public bool AdminCanCacheCredentials { get; set; }
        public bool? CanCacheCredentials { get; set; }
        public bool? Send_SendMeACopy { get; set; }
        public bool? Send_NotifyMeOnDownload { get; set; }
        public bool? Send_RequireRecipientLogin { get; set; }
        public bool? Send_ViewOnly { get; set; }
        public int? Send_Expiration { get; set; }
        public int? Send_MaxDownloads { get; set; }
        public bool? Send_LinkToLatest { get; set; }
        public bool? Send_EncryptEmail { get; set; }
        public bool? CanUseFileBox { get; set; }
        /// <summary>
        /// JsonIgnore keeps the live token out of JSON written from this object, including the
        /// object built by Copy.
        /// </summary>
        [JsonIgnore]
        public OAuthToken OAuthToken { get; set; }

        /// <summary>
        /// Requires both the admin permission and the user's own choice; an unset user choice
        /// counts as false.
        /// </summary>
        public bool EffectiveCanCacheCredentials() => AdminCanCacheCredentials && CanCacheCredentials.GetValueOrDefault();

        /// <summary>
        /// An unset admin setting allows the cache, while an unset user setting disables it.
        /// Example: admin unset and user true give true, and admin false gives false whatever the
        /// user chose.
        /// </summary>
        public bool EffectiveEnableOfflineCache() => AdminEnableOffilineCache.GetValueOrDefault(true) && EnableOfflineCache.GetValueOrDefault();

        /// <summary>
        /// Copies the source object's serialized fields onto this user.
        /// </summary>
        public void Copy(ODataObject source, JsonSerializer serializer)
        {
            if (source != null)
            {
                // Populate overwrites only the members present in the source JSON; members missing
                // from the source keep their current values.
                serializer.Populate(JObject.FromObject(source, serializer).CreateReader(), this);
            }
        }
    }
}
