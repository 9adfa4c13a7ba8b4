// Stand-in for the MeldaRix API client, written from its callers: enums and SafeEnum.
using System;
using Newtonsoft.Json;

namespace MeldaRix.Api.Client.Models
{
    public enum CapabilityName { AccessRightsCapability, BeginFileLock, CheckOut, Copy, CopyFrom, DeleteList, Description, Download, Favorites, FileDetails, FileLock, GetSendLink, Move, MoveFrom, Note, OverwriteDownloadedAccessRight, Plugins, Rename, RequestLink, SMaidUpload, SendLink, ShareSend, ShareSendCapabilityUriTemplate, ShareSource, ShareTarget, SigningForms, SigningFormsV2, Upload, WorkflowInitiationBin }
    public enum ZoneType { Connector, GDrive, LegalZone, Public, StorageZone, Subscription }
    public enum ZoneService { Azure, Box, Dropbox, ExchangeZone, FileShare, Generic, GoogleDrive, OneDrive, SharePoint, SharePointOnline }
    public enum LockType { Coauthoring }
    public enum Versioning { Disabled, Unversioned }
    public enum WorkflowType { Approval, Feedback, RequestDocument }
    public enum WorkflowStatus { InProgress, Completed, Rejected, Cancelled, ChangesRequested }
    public enum WorkflowRole { Reviewer }
    public enum UserRole { User, IsViewer, ShareWithAll, ManageAllFolder, MasterAdmin, Employee, UserManagement, PolicyManagement }
    public enum AddressListType { AccountDefault, All, DistributionGroup, PersonalContacts, SharedContacts }
    public enum ShareActionType { Email, SendEmailAndShare }
    public enum ShareAccessRightType { Download, RequestFiles, View, ViewOnly }
    public enum ShareType { Send, Request }
    public enum BundleType { ApprovalDocumentBundle, ApprovalDocumentReadOnlyBundle, DocumentBundle, ImageBundle }
    public enum IntegrationProvider { BelbeTix, Esignature, Office365Filters, Office365Validation }
    [Flags] public enum ItemOperations { AllowSendForBelbeTix = 1, AllowSendForESignature = 2 }
    public enum DlpStatus { Passed }
    public enum FileVirusStatus { Infected }
    public enum PreviewStatus { }
    public enum PinLockType { Off, IncreasingRetry }
    public enum DeviceLogEntryAction { }
    public enum ClientCapability { ReadItemCanDelete, ReadMultipleMetadata, UploadDirect }
    public enum UploadMethod { Threaded }
    public enum PolicyCategory { UserAccess, Access, Storage, FileAndFolder, ExchangeFolders }
    public enum ExceptionReason { Unknown, AccessDenied, AlreadyExists, CannotAccessDestinationFile, CannotUploadInMergeDestinationNotAccessible, DestinationNotFound, FolderDoesNotExist, ObjectNotFound, OutOfEmployeeLicenses, PasswordExpired, UploadFolderOrItemParentDoesNotExist }

    [JsonConverter(typeof(Converters.SafeEnumConverter))]
    public class SafeEnum<T> where T : struct
    {
        public string Value { get; set; }
        public T? Enum => System.Enum.TryParse(Value, out T e) ? e : (T?)null;
        public static implicit operator SafeEnum<T>(T e) => new SafeEnum<T> { Value = e.ToString() };
        public static bool operator ==(SafeEnum<T> a, T b) => a?.Enum is T e && e.Equals(b);
        public static bool operator !=(SafeEnum<T> a, T b) => !(a == b);
        public override bool Equals(object o) => o is SafeEnum<T> s ? s.Value == Value : o is T e && this == e;
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
        public override string ToString() => Value;
    }
}

namespace MeldaRix.Api.Client.Enums
{
    public enum ItemAlias { Box, Favorites, allshared }
}

namespace MeldaRix.Api.Client.Converters
{
    public class SafeEnumConverter : JsonConverter
    {
        public override bool CanConvert(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Models.SafeEnum<>);
        public override void WriteJson(JsonWriter w, object v, JsonSerializer s) => w.WriteValue(v.ToString());
        public override object ReadJson(JsonReader r, Type t, object existing, JsonSerializer s)
        {
            if (r.TokenType == JsonToken.Null) return null;
            var o = Activator.CreateInstance(t);
            t.GetProperty("Value").SetValue(o, r.Value?.ToString());
            return o;
        }
    }
}

namespace MeldaRix.Api.Client.Extensions
{
    public static class ObjectExtensions
    {
        public static Models.SafeEnum<T> ToSafeEnum<T>(this T e) where T : struct => e;
    }
}
