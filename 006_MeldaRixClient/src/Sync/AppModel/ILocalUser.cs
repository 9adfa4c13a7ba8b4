/*
 * Describes a stored user. It covers identity and account, subdomain and control-plane hosts, PIN
 * lock, offline cache and credential caching, cellular transfer, sync and disable flags, OAuth
 * token data, and defaults for sending files. Many options are nullable, and several have an
 * admin-side counterpart next to the user-side value.
 */
namespace MeldaRix.Client.Sync.AppModel
{
    using System;

    using Newtonsoft.Json;

    using MeldaRix.Api.Client.Models;
    using MeldaRix.Api.Client.Security.Authentication.OAuth2;

    public interface ILocalUser
    {
        string Id { get; set; }

        string Username { get; set; }

        Account Account { get; set; }

        long PoisonPillInterval { get; set; }

        string Subdomain { get; set; }

        string AppControlPlane { get; set; }

        string ApiControlPlane { get; set; }

        /// <summary>
        /// The admin lock type and the user lock type are kept separately, and both are nullable.
        /// </summary>
        PinLockType? AdminPinLockType { get; set; }

        PinLockType? PinLockType { get; set; }

        bool? EnableOpenExternal { get; set; }

        /// <summary>
        /// EnableOfflineCache and AdminEnableOffilineCache are both nullable.
        /// EffectiveEnableOfflineCache returns a plain bool, so callers that need a definite answer
        /// should use it.
        /// </summary>
        bool? EnableOfflineCache { get; set; }

        bool? AdminEnableOffilineCache { get; set; }

        bool? RestrictModifiedDevices { get; set; }

        string Alias { get; set; }

        bool IsLocked { get; set; }

        DateTimeOffset LastTimestamp { get; set; }

        DateTimeOffset LastLogin { get; set; }

        bool IsStandalone { get; set; }

        string OAuthTokenPath { get; set; }

        string Pin { get; set; }

        bool CellularSyncEnabled { get; set; }

        bool CelluarDataTransferEnabled { get; set; }

        DateTimeOffset? CellularDataNotice { get; set; }

        bool ExcludeFromSync { get; set; }

        bool DisabledByUser { get; set; }

        bool DisabledBySystem { get; set; }

        bool PromptForPasscode { get; set; }

        /// <summary>
        /// AdminCanCacheCredentials is non-nullable while CanCacheCredentials is nullable.
        /// EffectiveCanCacheCredentials gives the non-nullable answer.
        /// </summary>
        bool AdminCanCacheCredentials { get; set; }

        bool? CanCacheCredentials { get; set; }

        /// <summary>
        /// Each Send_ option is nullable, so null means that no value has been stored for that send
        /// default.
        /// </summary>
        bool? Send_SendMeACopy { get; set; }

        bool? Send_NotifyMeOnDownload { get; set; }

        bool? Send_RequireRecipientLogin { get; set; }

        bool? Send_ViewOnly { get; set; }

        int? Send_Expiration { get; set; }

        int? Send_MaxDownloads { get; set; }

        bool? Send_LinkToLatest { get; set; }

        bool? Send_EncryptEmail { get; set; }

        bool EffectiveCanCacheCredentials();

        bool EffectiveEnableOfflineCache();

        bool? CanUseFileBox { get; }

        Uri url { get; set; }

        OAuthToken OAuthToken { get; set; }

        /// <summary>
        /// Copies from a generic ODataObject using the supplied Newtonsoft JsonSerializer, so the
        /// source does not need to be an ILocalUser.
        /// </summary>
        void Copy(ODataObject source, JsonSerializer serializer);
    }
}
