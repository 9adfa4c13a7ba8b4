// Stand-in for the MeldaRix API client, written from its callers: the data models.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MeldaRix.Api.Client.Models
{
    public class ODataObject
    {
        public Uri url { get; set; }
        public string Id { get; set; }
    }

    public class ODataFeed<T> : ODataObject
    {
        [JsonProperty("odata.count")] public int count { get; set; }
        [JsonProperty("value")] public IEnumerable<T> Feed { get; set; }
    }

    public class Item : ODataObject, IEquatable<Item>
    {
        public Item Parent { get; set; }
        public string StreamID { get; set; }
        public string Name { get; set; }
        public string FileName { get; set; }
        public string Description { get; set; }
        public string Path { get; set; }
        public DateTime? ProgenyEditDate { get; set; }
        public DateTime? CreationDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public long? FileSizeBytes { get; set; }
        public Favorite Favorite { get; set; }
        public Zone Zone { get; set; }
        public User Owner { get; set; }
        public User Creator { get; set; }
        public string CreatorFirstName { get; set; }
        public string CreatorLastName { get; set; }
        public string CreatorNameShort { get; set; }
        public Account Account { get; set; }
        public string AssociatedFolderTemplateID { get; set; }
        public bool? IsHidden { get; set; }
        public bool HasMultipleVersions { get; set; }
        public SafeEnum<PreviewStatus> PreviewStatus { get; set; }
        public SafeEnum<ItemOperations> ItemOperations { get; set; }
        public virtual bool Equals(Item other) => other != null && other.Id == Id;
    }

    public class Folder : Item
    {
        public ItemInfo Info { get; set; }
        public IEnumerable<Item> Children { get; set; }
        public Redirection Redirection { get; set; }
        public bool? HasRemoteChildren { get; set; }
        public int? FileCount { get; set; }
        public int? ExpirationDays { get; set; }
        public Bundle Bundle { get; set; }
    }

    public class Bundle { public SafeEnum<BundleType> BundleType { get; set; } }

    public class File : Item
    {
        public FileLock FileLockInfo { get; set; }
        public User LockedBy { get; set; }
        public ItemInfo Info { get; set; }
        public string Hash { get; set; }
        public DlpInfo DlpInfo { get; set; }
        public SafeEnum<FileVirusStatus> VirusStatus { get; set; }
        public ESignatureDocument ESignatureDocument { get; set; }
        public string LocalFilePath { get; set; }
    }

    public class DlpInfo { public SafeEnum<DlpStatus> Status { get; set; } }
    public class ESignatureDocument { public DateTime? DateLastUpdated { get; set; } }

    public class FileLock : ODataObject
    {
        public string LockId { get; set; }
        public User Owner { get; set; }
        public SafeEnum<LockType> LockType { get; set; }
        public int? ExpirationTimeInMinutes { get; set; }
    }

    public class Link : Item { public Uri Uri { get; set; } }
    public class Note : Item { }
    public class SymbolicLink : Folder { public Uri Link { get; set; } }
    public class Redirection : Folder { public Uri Uri { get; set; } }

    public class ItemInfo : ODataObject
    {
        public bool? CanDownload { get; set; }
        public bool? CanUpload { get; set; }
        public bool? CanView { get; set; }
        public bool? CanSend { get; set; }
        public bool? CanDeleteCurrentItem { get; set; }
        public bool? CanDeleteChildItems { get; set; }
        public bool? CanManagePermissions { get; set; }
        public bool? CanEditFolderOpts { get; set; }
        public bool? CanAddFolder { get; set; }
        public bool? CanAddNode { get; set; }
        public bool? IsMyHomeFolder { get; set; }
        public bool? IsAStartFolder { get; set; }
        public SafeEnum<Versioning> Versioning { get; set; }
    }

    public class Principal : ODataObject
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Username { get; set; }
        public string Domain { get; set; }
    }

    public class User : Principal
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string Company { get; set; }
        public bool? IsConfirmed { get; set; }
        public Account Account { get; set; }
        public List<SafeEnum<UserRole>> Roles { get; set; }
    }

    public class AccountUser : User
    {
        public UserSecurity Security { get; set; }
        public IEnumerable<UserPolicy> Policies { get; set; }
        public int? StorageQuotaPercent { get; set; }
        public int? StorageQuotaLimitGB { get; set; }
    }

    public class UserSecurity { public bool? IsDisabled { get; set; } }

    public class Contact : Principal
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public bool? IsConfirmed { get; set; }
        public bool? IsDisabled { get; set; }
    }

    public class Group : Principal
    {
        public IEnumerable<Contact> Contacts { get; set; }
        public bool? IsShared { get; set; }
    }

    public class Account : ODataObject
    {
        public AccountPreferences Preferences { get; set; }
        public bool? IsFreeTrial { get; set; }
        public string PlanTrack { get; set; }
        public MobileSecuritySettings MobileSecuritySettings { get; set; }
    }

    public class MobileSecuritySettings : ODataObject { }

    public class AccountPreferences : ODataObject
    {
        public bool? IsFINRA { get; set; }
        public IEnumerable<SafeEnum<IntegrationProvider>> IntegrationProviders { get; set; }
        public bool? EnableViewOnly { get; set; }
        public int? ShareIDMaxExpirationDays { get; set; }
        public bool? EnableDocumentApprovalWorkflow { get; set; }
        public bool? EnableMeldaRixCloudRendering { get; set; }
        public bool? EnableHomeFolders { get; set; }
        public int? ExpirationDays { get; set; }
        public int? SyncConcurrentTransferThreadsLimit { get; set; }
        public bool? AllowDownloadNotificationsWithoutAdmin { get; set; }
        public bool? ShowDownloadLinkInUploadNotification { get; set; }
        public bool? RequireLoginOnDownload { get; set; }
        public bool? RequireLoginOnUpload { get; set; }
        public bool? RequireCompanyNameWithUserInfo { get; set; }
        public bool? EnableEncryptedEmailForOutlookPlugin { get; set; }
        public bool? IsQuotaLimitAvailable { get; set; }
        public bool? EnableAsyncDistributionGroupNotifications { get; set; }
        public bool? EnablePolicyBasedAdministration { get; set; }
    }

    public class ActiveDirectoryUser : ODataObject
    {
        public string ADGuid { get; set; }
        public Contact Contact { get; set; }
        public IEnumerable<string> Emails { get; set; }
        public bool IsMasterAdmin { get; set; }
        public bool? IsDisabled { get; set; }
        public IEnumerable<UserPolicy> Policies { get; set; }
    }

    public class ActiveDirectoryGroup : ODataObject
    {
        public string ADGuid { get; set; }
        public Group Group { get; set; }
    }

    public class Policy : ODataObject
    {
        public string Name { get; set; }
        public bool? IsDefault { get; set; }
        public SafeEnum<PolicyCategory> Category { get; set; }
    }

    public class UserAccessPolicy : Policy { public UserAccessPolicySettings Settings { get; set; } }
    public class UserAccessPolicySettings { public bool AddToSharedAddressBook { get; set; } }

    public class UserPolicy : ODataObject
    {
        public string UserId { get; set; }
        public Policy Policy { get; set; }
        public bool? Active { get; set; }
    }

    public class Session : ODataObject { }
    public class Zone : ODataObject
    {
        public SafeEnum<ZoneType> ZoneType { get; set; }
        public SafeEnum<ZoneService> ZoneServices { get; set; }
        public bool? IsHIPAAZone { get; set; }
    }

    public class Favorite : ODataObject { public Item Item { get; set; } }
    public class FavoriteFolder : ODataObject { public Item Folder { get; set; } }

    public class Capability : ODataObject
    {
        public SafeEnum<CapabilityName> Name { get; set; }
        public IEnumerable<string> SupportedDataTypes { get; set; }
        public IEnumerable<string> ScopedHostsAndProviders { get; set; }
    }

    public class AccessControl : ODataObject
    {
        public Principal Principal { get; set; }
        public bool? CanUpload { get; set; }
        public bool? CanDownload { get; set; }
        public bool? CanView { get; set; }
        public bool? CanDelete { get; set; }
        public bool? CanManagePermissions { get; set; }
        public bool? IsOwner { get; set; }
        public bool? NotifyOnUpload { get; set; }
        public bool? NotifyOnDownload { get; set; }
    }

    public class NotifyUsersParams { public IEnumerable<string> UserIds { get; set; } public string CustomMessage { get; set; } }

    public class Share : ODataObject
    {
        public Uri Uri { get; set; }
        public IEnumerable<Item> Items { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public bool? RequireUserInfo { get; set; }
        public bool? RequireLogin { get; set; }
        public SafeEnum<ShareType> ShareType { get; set; }
        public IEnumerable<ShareAlias> Recipients { get; set; }
        public Item Parent { get; set; }
        public int? MaxDownloads { get; set; }
        public ShareAccessRight ShareAccessRight { get; set; }
        public bool? IsViewOnly { get; set; }
        public bool? UsesStreamIDs { get; set; }
    }

    public class ShareAlias : ODataObject { public User User { get; set; } }
    public class ShareAccessRight : ODataObject { public SafeEnum<ShareAccessRightType> AccessRightType { get; set; } }

    public class ShareSendParams
    {
        public IEnumerable<string> Items { get; set; }
        public IList<string> Emails { get; set; }
        public bool? CcSender { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public int? ExpirationDays { get; set; }
        public bool? NotifyOnDownload { get; set; }
        public bool? RequireLogin { get; set; }
        public bool? RequireUserInfo { get; set; }
        public bool? SendAnon { get; set; }
        public int? MaxDownloads { get; set; }
        public ShareAccessRight ShareAccessRight { get; set; }
        public bool? IsViewOnly { get; set; }
        public bool? UsesStreamIDs { get; set; }
    }

    public class ShareRequestParams
    {
        public string FolderId { get; set; }
        public IList<string> Emails { get; set; }
        public bool? CcSender { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public int? ExpirationDays { get; set; }
        public bool? NotifyOnUpload { get; set; }
        public bool? RequireLogin { get; set; }
    }

    public class EncryptedEmail : ODataObject { }
    public class EncryptedEmailCreateParams
    {
        public IList<Principal> ToRecipients { get; set; }
        public bool? NotifyOnUse { get; set; }
        public string Subject { get; set; }
        public int? ExpirationDays { get; set; }
        public bool? SendSeparateActivation { get; set; }
        public bool? RequireLogin { get; set; }
        public bool? RequireUserInfo { get; set; }
    }
    public class EncryptedEmailSendParams { public Item Message { get; set; } public IEnumerable<Item> Attachments { get; set; } }

    public class Workflow : ODataObject
    {
        public IEnumerable<WorkflowParticipant> Participants { get; set; }
        public SafeEnum<WorkflowType> WorkflowType { get; set; }
        public SafeEnum<WorkflowStatus> Status { get; set; }
        public DateTime? LastComment { get; set; }
        public DateTime? LastStatusUpdate { get; set; }
        public string DisplayName { get; set; }
        public DateTime? Due { get; set; }
        public int Version { get; set; }
    }

    public class WorkflowParticipant : ODataObject
    {
        public Contact Contact { get; set; }
        public SafeEnum<WorkflowRole> Role { get; set; }
        public SafeEnum<WorkflowStatus> Status { get; set; }
    }

    public class CreateWorkflowParams
    {
        public DateTime? Due { get; set; }
        public IEnumerable<WorkflowParticipant> Participants { get; set; }
        public string Message { get; set; }
        public bool? RestartOnNewVersion { get; set; }
    }

    public class ItemProtocolLink : ODataObject { public string Link { get; set; } }
    public class DownloadSpecification : ODataObject { public Uri DownloadUrl { get; set; } }
    public class AsyncOperation : ODataObject { }
    public class Output : ODataObject { }

    public class SearchResults : ODataObject { public IEnumerable<SearchResult> Results { get; set; } }
    public class SearchResult : ODataObject
    {
        public string Url { get; set; }
        public string ItemID { get; set; }
        public string ItemType { get; set; }
        public string MD5 { get; set; }
        public FileVirusStatus VirusStatus { get; set; }
        public string DisplayName { get; set; }
        public string AccountID { get; set; }
        public string CreatorID { get; set; }
        public DateTime CreationDate { get; set; }
        public string CreatorFirstName { get; set; }
        public string CreatorLastName { get; set; }
        public string CreatorName { get; set; }
        public string ParentID { get; set; }
        public string ParentName { get; set; }
        public PreviewStatus PreviewStatus { get; set; }
        public string FileName { get; set; }
        public string Details { get; set; }
        public string StreamID { get; set; }
        public long Size { get; set; }
    }

    public class UploadSpecificationRequest
    {
        public Uri Parent { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public string Details { get; set; }
        public bool ForceUnique { get; set; }
        public bool Overwrite { get; set; }
        public UploadMethod? Method { get; set; }
        public string Tool { get; set; }
        public List<Capability> ProviderCapabilities { get; set; }
        public int? ThreadCount { get; set; }
        public bool BatchLast { get; set; }
        public string BatchId { get; set; }
    }
}
