/*
 * Builds immutable analytics event descriptors. Each EventAction carries a category, an action
 * string, an optional label and a numeric value. Because the constructors are protected, code
 * outside subclasses gets instances only from the static creators. The creators turn domain inputs
 * into labels through shared helpers: EventResult and other enums go through
 * NameAttribute.ReadName, zones through ZoneToAnalyticsName, providers through
 * ProviderToAnalyticsName, and item collections through ItemArrayToItemType, which also yields the
 * item count used as Value. Equals and GetHashCode cover all four fields, so two events built from
 * the same inputs behave as one key in sets and dictionaries.
 */
using System;
using System.Collections.Generic;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Core.Services.Analytics
{
    /// <summary>
    /// A value object for one analytics event. All fields are readonly and are set once in a
    /// constructor, so an instance never changes after creation.
    /// </summary>
    public class EventAction
    {
        /// <summary>
        /// Event name such as "launch_start". Several creators reuse one name under different
        /// categories, for example "recipients" and "meldarix_start", so Category is needed to tell
        /// those events apart.
        /// </summary>
        public readonly string Action;
        public readonly EventCategory Category;
        /// <summary>
        /// Optional detail about the event. It stays null when a creator passes no label, as in
        /// GetLaunchFinishEvent or GetExitEvent.
        /// </summary>
        public readonly string Label;
        /// <summary>
        /// Numeric payload whose meaning depends on the creator: an item count, a byte size, a
        /// transfer rate, a contact count or a tutorial page. It is 0 when the creator gives none.
        /// </summary>
        public readonly long Value;

        #region ctor
        /// <summary>
        /// Plain string-label constructor. Label defaults to null and value to 0, so a creator
        /// passing only category and action gets an event with neither. Overload resolution picks
        /// this constructor whenever the third argument is a string or is omitted.
        /// </summary>
        protected EventAction(EventCategory category, string action, string label = null, long value = 0)
        {
            Category = category;
            Action = action;
            Label = label;
            Value = value;
        }

        /// <summary>
        /// Chosen when the third argument is an EventResult. The result and its lowercased enum
        /// name are handed to NameAttribute.ReadName, and the string it returns becomes Label. For
        /// example, a result named Done passes "done" as the second argument.
        /// </summary>
        protected EventAction(EventCategory category, string action, EventResult result, long value = 0)
            : this(category, action, NameAttribute.ReadName(result, result.ToString().ToLower()), value)
        {

        }
        /// <summary>
        /// Object-label constructor used for enums such as ItemType, AddressBook and TopFolderType.
        /// Both label and defaultLabel go to NameAttribute.ReadName. Callers build defaultLabel
        /// themselves, so casing differs by creator: item types are lowercased, while TopFolderType
        /// and AddressBook use raw ToString.
        /// </summary>
        protected EventAction(EventCategory category, string action, object label, string defaultLabel, long value = 0)
        {
            Category = category;
            Action = action;
            Label = NameAttribute.ReadName(label, defaultLabel);
            Value = value;
        }
        #endregion


        #region Equality
        /// <summary>
        /// Combines the same four fields that Equals compares, using the 17/23 multiply-and-add
        /// pattern. A null Action or Label is skipped rather than hashed, so two equal events that
        /// both have null fields still produce equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int hash = 17;
                hash = hash * 23 + Category.GetHashCode();
                if (Action != null)
                {
                    hash = hash * 23 + Action.GetHashCode();
                }
                if (Label != null)
                {
                    hash = hash * 23 + Label.GetHashCode();
                }
                hash = hash * 23 + Value.GetHashCode();
                
                return hash;
            }
        }

        /// <summary>
        /// Compares field by field. The as cast makes null and any non-EventAction object unequal.
        /// Strings are compared by value, so two separate GetExitEvent results are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as EventAction;

            if (other == null)
            {
                return false;
            }

            return this.Action == other.Action &&
                this.Category == other.Category &&
                this.Label == other.Label &&
                this.Value == other.Value;
        }
        #endregion

        #region Util statics

        /// <summary>
        /// Folds a sequence into one ItemType by OR-ing each item's type, counting items in the
        /// same pass so the sequence is enumerated only once. For example, one File and two Folders
        /// give count 3 and ItemType.File | ItemType.Folder. An empty sequence gives count 0 and
        /// ItemType.None, and a null sequence throws as soon as foreach starts.
        /// </summary>
        public static ItemType ItemArrayToItemType(IEnumerable<Item> items, out int count)
        {
            count = 0;
            ItemType result = ItemType.None;
            foreach(var item in items)
            {
                count++;
                result |= ItemToItemType(item);
            }
            return result;
        }

        /// <summary>
        /// Checks File, Folder, Link and Note in that order and returns the first match. Any other
        /// type gives ItemType.None, and so does null, because every is test on null is false.
        /// </summary>
        public static ItemType ItemToItemType(Item item)
        {
            if(item is File)
            {
                return ItemType.File;
            }
            else if (item is Folder)
            {
                return ItemType.Folder;
            }
            else if (item is Link)
            {
                return ItemType.Link;
            }
            else if (item is Note)
            {
                return ItemType.Note;
            }
            return ItemType.None;
        }

        /// <summary>
        /// Produces the zone label used by transfer, folder-creation and timing events. A null zone
        /// counts as public.
        /// </summary>
        public static string ZoneToAnalyticsName(Zone zone)
        {
            if (zone == null)
            {
                return "sf_public";
            }

            // The service check runs first and wins: a zone whose service is Box returns "szc_box"
            // whatever its ZoneType. Both SharePoint variants share "szc_sp". Only when no listed
            // service matches does the ZoneType switch below decide.
            switch (zone.ZoneServices.Enum)
            {
                case ZoneService.FileShare: return "szc_cifs";
                case ZoneService.SharePoint:
                case ZoneService.SharePointOnline: return "szc_sp";
                case ZoneService.Azure: return "szc_azure";
                case ZoneService.Box: return "szc_box";
                case ZoneService.Dropbox: return "szc_dropbox";
                case ZoneService.OneDrive: return "szc_onedrive";
                case ZoneService.ExchangeZone: return "szc_exchange";
                case ZoneService.GoogleDrive: return "szc_googledrive";
                case ZoneService.Generic: return "szc_generic";
            }
            
            // Public and GDrive zones report "sf_public", while Connector, StorageZone and
            // Subscription report "sf_private". Any unlisted type falls through to the public
            // default after the switch.
            switch (zone.ZoneType.Enum)
            {
                case ZoneType.Public:
                case ZoneType.GDrive: return "sf_public";
                case ZoneType.Connector:
                case ZoneType.StorageZone:
                case ZoneType.Subscription: return "sf_private";
            }
            return "sf_public";
        }

        /// <summary>
        /// Prefixes the provider name unchanged, so "dropbox" becomes "szc_dropbox". A null
        /// provider yields just "szc_", because string concatenation treats null as empty.
        /// </summary>
        public static string ProviderToAnalyticsName(string provider)
        {
            return "szc_" + provider;
        }
        #endregion

        #region Util overrides
        /// <summary>
        /// Leaves out Label and Value, so two unequal events can print the same text.
        /// </summary>
        public override string ToString() //for debugging
        {
            return Category + " - " + Action;
        }
        #endregion

        #region Static creators
        /// <summary>
        /// Public entry point for events that have no dedicated creator. It passes straight through
        /// to the string-label constructor.
        /// </summary>
        public static EventAction CreateNew(EventCategory category, string action, string label, long value = 0)
        {
            return new EventAction(category, action, label, value);
        }

        /// <summary>
        /// The label records whether the launch was direct or went through the helper.
        /// </summary>
        public static EventAction GetLaunchEvent(bool direct)
        {
            return new EventAction(EventCategory.App,
                "launch_start",
                direct ? "direct" : "helper");
        }
        public static EventAction GetLaunchFinishEvent()
        {
            return new EventAction(EventCategory.App,
                "launch_finish");
        }

        public static EventAction GetExitEvent()
        {
            return new EventAction(EventCategory.App,
                "exit");
        }

        /// <summary>
        /// Uses the Goal category, with the account subdomain as the label, exactly as given.
        /// </summary>
        public static EventAction GetFirstTimeLogin(string subdomain)
        {
            return new EventAction(EventCategory.Goal,
                "ftuaddaccount",
                subdomain);
        }

        public static EventAction GetEnterBackground()
        {
            return new EventAction(EventCategory.App,
                "enter_background");
        }

        public static EventAction GetEnterForeground()
        {
            return new EventAction(EventCategory.App,
                "enter_foreground");
        }

        /// <summary>
        /// The label is the zone's analytics name, so a null zone labels the event "sf_public".
        /// </summary>
        public static EventAction GetCreateFolder(Zone storageZone)
        {
            return new EventAction(EventCategory.Create,
                "createfolder_start",
                ZoneToAnalyticsName(storageZone));
        }

        /// <summary>
        /// Finish creators like this one carry only the EventResult-derived label and leave Value
        /// at 0.
        /// </summary>
        public static EventAction GetCreateFolderFinish(EventResult result)
        {
            return new EventAction(EventCategory.Create,
                "createfolder_finish",
                result);
        }

        public static EventAction GetCreateEncryptedEmailStart()
        {
            return new EventAction(EventCategory.Create,
                "createencryptedemail_start");
        }

        public static EventAction GetCreateEncryptedEmailFinish(EventResult result)
        {
            return new EventAction(EventCategory.Create,
                "createencryptedemail_finish",
                result);
        }

        /// <summary>
        /// Passes the mode twice: as the object for NameAttribute.ReadName and, lowercased, as the
        /// default label.
        /// </summary>
        public static EventAction GetConnectionChanged(ConnectionMode mode)
        {
            return new EventAction(EventCategory.Connection,
                "connection_changed",
                mode,
                mode.ToString().ToLower());
        }

        /// <summary>
        /// The label is "yes" or "no" according to allowed.
        /// </summary>
        public static EventAction GetCellularTransferChanged(bool allowed)
        {
            return new EventAction(EventCategory.Connection,
                "cellular_transfer_allowed",
                allowed ? "yes" : "no");
        }

        /// <summary>
        /// Unlike most enum-based creators, this one passes folderType.ToString() as the default
        /// label without lowercasing it.
        /// </summary>
        public static EventAction GetTopFolderEvent(TopFolderType folderType)
        {
            return new EventAction(EventCategory.Navigate,
                "topfolder",
                folderType,
                folderType.ToString());
        }

        /// <summary>
        /// Labels the event "pin" or "passcode" according to isPin. The biometrics creators below
        /// use the same mapping.
        /// </summary>
        public static EventAction GetPasscodeEnabledAdmin(bool isPin) { return new EventAction(EventCategory.Security, "pinpasscode_enabled_admin", isPin ? "pin" : "passcode"); }

        public static EventAction GetPasscodeEnabledUser(bool isPin) { return new EventAction(EventCategory.Security, "pinpasscode_enabled_user", isPin ? "pin" : "passcode"); }

        public static EventAction GetPasscodeDisabled() { return new EventAction(EventCategory.Security, "pinpasscode_disabled"); }

        public static EventAction GetBiometricsEnabed(bool isPin) { return new EventAction(EventCategory.Security, "biometrics_enabled", isPin ? "pin" : "passcode"); }

        public static EventAction GetBiometricsDisabled(bool isPin) { return new EventAction(EventCategory.Security, "biometrics_disabled", isPin ? "pin" : "passcode"); }

        /// <summary>
        /// Value holds the number of items shared, and the label comes from their combined
        /// ItemType. As an example of the lowercased default label, a single File item gives "file"
        /// with Value 1.
        /// </summary>
        public static EventAction GetShareByMeldaRixStart(IEnumerable<Item> items) 
        {
            int count;
            var itemtype = ItemArrayToItemType(items, out count);
            return new EventAction(EventCategory.Share, "meldarix_start", itemtype, itemtype.ToString().ToLower(), count); 
        }
        
        /// <summary>
        /// Shares the action name "meldarix_finish" with GetRequestFinish. In Equals, only Category
        /// (Share versus Request) separates the two.
        /// </summary>
        public static EventAction GetShareByMeldaRixFinish(EventResult result) { return new EventAction(EventCategory.Share, "meldarix_finish", result); }
        
        /// <summary>
        /// The named value argument leaves Label null. The same "recipients" action appears under
        /// the Access and Request categories.
        /// </summary>
        public static EventAction GetShareRecipients(int numRecipients) { return new EventAction(EventCategory.Share, "recipients", value: numRecipients); }

        /// <summary>
        /// The caller supplies the category, and numContacts becomes Value.
        /// </summary>
        public static EventAction GetAddressBookEvent(EventCategory category, AddressBook addressBook, int numContacts) 
        { 
            return new EventAction(category, "addressbook", addressBook, addressBook.ToString(), numContacts); 
        }

            /// <summary>
            /// Uses the same item folding and count as GetShareByMeldaRixStart, under the action
            /// "link".
            /// </summary>
            public static EventAction GetShareByCopyLink(IEnumerable<Item> items)
        { 
            int count;
            var itemtype = ItemArrayToItemType(items, out count);
            return new EventAction(EventCategory.Share, "link", itemtype, itemtype.ToString().ToLower(), count); 
        }
        
        public static EventAction GetShareByEncryptedEmailStart(IEnumerable<Item> items) {
            int count;
            var itemtype = ItemArrayToItemType(items, out count);
            return new EventAction(EventCategory.Share, "encryptedemail_start", itemtype, itemtype.ToString().ToLower(), count); 
        }
        
        public static EventAction GetShareByEncryptedEmailFinish(EventResult result) { return new EventAction(EventCategory.Share, "encryptedemail_finish", result); }

        public static EventAction GetAddUserStart() { return new EventAction(EventCategory.Access, "adduser_start"); }
        
        public static EventAction GetAddUserFinish(EventResult result) { return new EventAction(EventCategory.Access, "adduser_finish", result); }
        
        public static EventAction GetAddUserRecipients(int numRecipients) { return new EventAction(EventCategory.Access, "recipients", value: numRecipients); }

        /// <summary>
        /// The label is the file extension and Value is the size in bytes.
        /// </summary>
        public static EventAction GetUploadFile(string extension, long fileSizeBytes)
        {
            return new EventAction(EventCategory.Transfer, "uploadfile_start", extension, value: fileSizeBytes);
        }
        /// <summary>
        /// Converts the zone to its analytics name and delegates to the string overload, so both
        /// overloads produce identical events for the same zone.
        /// </summary>
        public static EventAction GetUploadFileFinish(Zone storageZone, int transferRate)
        {
            return GetUploadFileFinish(ZoneToAnalyticsName(storageZone), transferRate);
        }
        public static EventAction GetUploadFileFinish(string storageZone, int transferRate)
        {
            return new EventAction(EventCategory.Transfer, "uploadfile_finish", storageZone, value: transferRate);
        }

        /// <summary>
        /// Request start events always use the label built from ItemType.File, with default label
        /// "file" and Value 0, whatever the request contains.
        /// </summary>
        public static EventAction GetRequestStart()
        {
            return new EventAction(EventCategory.Request,
                "meldarix_start",
                ItemType.File, ItemType.File.ToString().ToLower());
        }
        
        public static EventAction GetRequestFinish(EventResult result) { return new EventAction(EventCategory.Request, "meldarix_finish", result); }
        
        public static EventAction GetRequestRecipients(int numRecipients) { return new EventAction(EventCategory.Request, "recipients", value: numRecipients); }

        public static EventAction GetExternalAppStart(string externalAppName) { return new EventAction(EventCategory.External, "ext_app_start", externalAppName); }
        public static EventAction GetExternalAppFinish(EventResult result) { return new EventAction(EventCategory.External, "ext_app_finish", result); }

        /// <summary>
        /// onDemand picks the action suffix, "_ondemand" or "_sync". The label and value are the
        /// same either way.
        /// </summary>
        public static EventAction GetDownloadFileStart(bool onDemand, string extension, long fileSizeBytes)
        {
            return onDemand ? new EventAction(EventCategory.Transfer, "downloadfile_start_ondemand", extension, value: fileSizeBytes)
                            : new EventAction(EventCategory.Transfer, "downloadfile_start_sync", extension, value: fileSizeBytes);
        }
        /// <summary>
        /// As in GetDownloadFileStart, onDemand picks only the action suffix. The label is the
        /// zone's analytics name and Value is the transfer rate.
        /// </summary>
        public static EventAction GetDownloadFileFinish(bool onDemand, Zone storageZone, int transferRate)
        {
            return onDemand ? new EventAction(EventCategory.Transfer, "downloadfile_finish_ondemand", ZoneToAnalyticsName(storageZone), value: transferRate)
                            : new EventAction(EventCategory.Transfer, "downloadfile_finish_sync", ZoneToAnalyticsName(storageZone), value: transferRate);
        }
        public static EventAction GetExternalDownloadFileStart(string extension, long fileSizeBytes)
        {
            return new EventAction(EventCategory.Transfer, "downloadfile_start_external", extension, value: fileSizeBytes);
        }
        public static EventAction GetExternalDownloadFileFinish(Zone storageZone, int transferRate)
        {
            return new EventAction(EventCategory.Transfer, "downloadfile_finish_external", ZoneToAnalyticsName(storageZone), value: transferRate);
        }

        public static EventAction GetViewOnlineStart(string doctype, long size)
        {
            return new EventAction(EventCategory.View, "viewfile_online_start", doctype, value: size);
        }
        public static EventAction GetViewOnlineFinish(string doctype, long size)
        {
            return new EventAction(EventCategory.View, "viewfile_online_finish", doctype, value: size);
        }

        /// <summary>
        /// Records a favorite as a single folder: the label comes from ItemType.Folder and Value is
        /// fixed at 1, regardless of the input.
        /// </summary>
        public static EventAction GetAddFavorite()
        {
            return new EventAction(EventCategory.Favorite,
                "addfavorite",
                ItemType.Folder, ItemType.Folder.ToString().ToLower(),
                1);
        }

        public static EventAction GetViewVersions()
        {
            return new EventAction(EventCategory.View,
                "viewversions");
        }

        /// <summary>
        /// Mirrors GetAddFavorite: a folder label and a fixed Value of 1.
        /// </summary>
        public static EventAction GetRemoveFavorite()
        {
            return new EventAction(EventCategory.Favorite,
                "removefavorite",
                ItemType.Folder, ItemType.Folder.ToString().ToLower(),
                1);
        }

        public static EventAction GetEditUserStart() { return new EventAction(EventCategory.Access, "edituser_start"); }

        public static EventAction GetEditUserFinish(EventResult result) { return new EventAction(EventCategory.Access, "edituser_finish", result); }

        public static EventAction GetPermissionDeleteUser() { return new EventAction(EventCategory.Access, "deleteuser"); }

        /// <summary>
        /// Value counts the items added to sync, and the label comes from their combined type.
        /// </summary>
        public static EventAction GetAddToSync(IEnumerable<Item> items)
        {
            int count;
            var itemtype = ItemArrayToItemType(items, out count);
            return new EventAction(EventCategory.Sync, "addtosync", itemtype, itemtype.ToString().ToLower(), count);
        }
        public static EventAction GetRemoveFromSync(IEnumerable<Item> items)
        {
            int count;
            var itemtype = ItemArrayToItemType(items, out count);
            return new EventAction(EventCategory.Sync, "removefromsync", itemtype, itemtype.ToString().ToLower(), count);
        }
        public static EventAction GetRemoveCachedFiles() { return new EventAction(EventCategory.Sync, "removecachedfiles"); }

        public static EventAction GetConnectorAccountLinkStart(string provider) { return new EventAction(EventCategory.Account, "connectoraccount_link_start", ProviderToAnalyticsName(provider)); }
        public static EventAction GetConnectorAccountLinkFinish(EventResult result) { return new EventAction(EventCategory.Account, "connectoraccount_link_finish", result); }

        public static EventAction GetConnectorAccountUnlinkStart(string provider) { return new EventAction(EventCategory.Account, "connectoraccount_unlink_start", ProviderToAnalyticsName(provider)); }
        public static EventAction GetConnectorAccountUnlinkFinish(EventResult result) { return new EventAction(EventCategory.Account, "connectoraccount_unlink_finish", result); }

        public static EventAction GetAddAccountStart() { return new EventAction(EventCategory.Account, "addaccount_start"); }
        public static EventAction GetAddAccountFinish(EventResult result) { return new EventAction(EventCategory.Account, "addaccount_finish", result); }

        public static EventAction GetSelectAccountStart() { return new EventAction(EventCategory.Account, "selectaccount_start"); }
        public static EventAction GetSelectAccountFinish(EventResult result) { return new EventAction(EventCategory.Account, "selectaccount_finish", result); }

        public static EventAction GetDeleteAccountStart() { return new EventAction(EventCategory.Account, "deleteaccount_start"); }
        public static EventAction GetDeleteAccountFinish(EventResult result) { return new EventAction(EventCategory.Account, "deleteaccount_finish", result); }

        public static EventAction GetLogoutAccountStart() { return new EventAction(EventCategory.Account, "logoutaccount_start"); }
        public static EventAction GetLogoutAccountFinish(EventResult result) { return new EventAction(EventCategory.Account, "logoutaccount_finish", result); }

        /// <summary>
        /// Like the other multi-item start creators, this enumerates items once to get both the
        /// label and the count.
        /// </summary>
        public static EventAction GetCopyItemStart(IEnumerable<Item> items)
        {
            int count;
            var itemtype = ItemArrayToItemType(items, out count);
            return new EventAction(EventCategory.Transfer, "copy_item_start", itemtype, itemtype.ToString().ToLower(), count);
        }
        public static EventAction GetCopyItemFinish(EventResult result) { return new EventAction(EventCategory.Transfer, "copy_item_finish", result); }

        public static EventAction GetMoveItemStart(IEnumerable<Item> items)
        {
            int count;
            var itemtype = ItemArrayToItemType(items, out count);
            return new EventAction(EventCategory.Transfer, "move_item_start", itemtype, itemtype.ToString().ToLower(), count);
        }
        public static EventAction GetMoveItemFinish(EventResult result) { return new EventAction(EventCategory.Transfer, "move_item_finish", result); }

        public static EventAction GetDeleteItemStart(IEnumerable<Item> items)
        {
            int count;
            var itemtype = ItemArrayToItemType(items, out count);
            return new EventAction(EventCategory.Delete, "deleteitem_start", itemtype, itemtype.ToString().ToLower(), count);
        }
        public static EventAction GetDeleteItemFinish(EventResult result) { return new EventAction(EventCategory.Delete, "deleteitem_finish", result); }

        public static EventAction GetDeleteVersionStart(IEnumerable<Item> items)
        {
            int count;
            var itemtype = ItemArrayToItemType(items, out count);
            return new EventAction(EventCategory.Delete, "deleteversion_start", itemtype, itemtype.ToString().ToLower(), count);
        }
        public static EventAction GetDeleteVersionFinish(EventResult result) { return new EventAction(EventCategory.Delete, "deleteversion_finish", result); }

        public static EventAction GetDownloadVersionStart(string extension, long fileSizeBytes) 
        {
            return new EventAction(EventCategory.Transfer, "downloadversion_start", extension, value: fileSizeBytes); 
        }

        public static EventAction GetDownloadVersionFinish(EventResult result) 
        { 
            return new EventAction(EventCategory.Transfer, "downloadversion_finish", result); 
        }

        /// <summary>
        /// The media creators share the actions "select" and "capture" and differ only by label.
        /// count reaches Value through the fourth positional parameter.
        /// </summary>
        public static EventAction GetMediaPhotoSelect(long count) { return new EventAction(EventCategory.Media, "select", "photo", count); }
        public static EventAction GetMediaVideoSelect(long count) { return new EventAction(EventCategory.Media, "select", "video", count); }
        public static EventAction GetMediaPhotoCapture(long count) { return new EventAction(EventCategory.Media, "capture", "photo", count); }
        public static EventAction GetMediaVideoCapture(long count) { return new EventAction(EventCategory.Media, "capture", "video", count); }
        public static EventAction GetMediaAudioCapture(long count) { return new EventAction(EventCategory.Media, "capture", "audio", count); }

        /// <summary>
        /// Single-item variant: the label comes from ItemToItemType and Value stays 0.
        /// </summary>
        public static EventAction GetRenameStart(Item item)
        {
            var itemtype = ItemToItemType(item);
            return new EventAction(EventCategory.Update, "rename_start", itemtype, itemtype.ToString().ToLower());
        }
        public static EventAction GetRenameFinish(EventResult result) { return new EventAction(EventCategory.Update, "rename_finish", result); }

        public static EventAction GetDoubleClickOpenEdit(string extension) { return new EventAction(EventCategory.View, "doubleclick_openedit", extension); }

        public static EventAction GetDoubleClickPreview(string extension) { return new EventAction(EventCategory.View, "doubleclick_preview", extension); }

        public static EventAction GetViewFileRenderIssue(string extension, long fileSizeBytes)
        {
            return new EventAction(EventCategory.View, "viewfile_renderissue", extension, value: fileSizeBytes);
        }

        /// <summary>
        /// fileSizeBytes binds positionally to value, giving the same result as the named-argument
        /// form used by other creators.
        /// </summary>
        public static EventAction GetOpenEditStart(string extension, long fileSizeBytes)
        {
            return new EventAction(EventCategory.Edit, "openedit_start", extension, fileSizeBytes);
        }

        public static EventAction GetOpenEditLaunchApp(string appName) { return new EventAction(EventCategory.Edit, "openedit_launchapp", appName); }
        
        public static EventAction GetOpenEditFinish(string extension, long fileSizeBytes)
        {
            return new EventAction(EventCategory.Edit, "openedit_finish", extension, fileSizeBytes);
        }

        /// <summary>
        /// The label is "initial_login" or "user_initiated" according to initialLogin.
        /// </summary>
        public static EventAction GetTutorialStart(bool initialLogin) { return new EventAction(EventCategory.Navigate, "tutorial_start", initialLogin ? "initial_login" : "user_initiated"); }
        
        /// <summary>
        /// Value is the page the tutorial ended on. The label is "done" when all pages were viewed
        /// and "quit" otherwise.
        /// </summary>
        public static EventAction GetTutorialFinish(long page, bool viewedAllPages) { return new EventAction(EventCategory.Navigate, "tutorial_finish", viewedAllPages ? "done" : "quit", value: page); }

        /// <summary>
        /// Resolves the label through NameAttribute.ReadName with a lowercased default, then uses
        /// the plain string constructor.
        /// </summary>
        public static EventAction GetJumplist(JumplistAction action)
        {
            return new EventAction(EventCategory.Navigate, "jumplist", NameAttribute.ReadName(action, action.ToString().ToLower()));
        }

        public static EventAction GetUpgradeAvailable(string version) { return new EventAction(EventCategory.App, "upgrade_available", version); }
        
        /// <summary>
        /// The default name passed here is not lowercased, unlike in GetJumplist.
        /// </summary>
        public static EventAction GetUpgradeStart(UpgradeStartMethod method) 
        { return new EventAction(EventCategory.App, "upgrade_start", NameAttribute.ReadName(method, method.ToString())); }
        
        /// <summary>
        /// The label names the delay unit and Value carries the caller's delay amount.
        /// </summary>
        public static EventAction GetUpgradeStartDelay(UpgradeStartDelayUnits units, long value) 
        { return new EventAction(EventCategory.App, "upgrade_startdelay", NameAttribute.ReadName(units, units.ToString()), value: value); }
        
        public static EventAction GetUpgradeFinish(EventResult result) { return new EventAction(EventCategory.App, "upgrade_finish", result); }

        /// <summary>
        /// Like GetUpgradeStart, this passes the enum name unlowercased as the default label.
        /// </summary>
        public static EventAction GetHelperMode(HelperMode mode) { return new EventAction(EventCategory.App, "helper_mode", NameAttribute.ReadName(mode, mode.ToString())); }
        public static EventAction GetHelperHost(string hostName) { return new EventAction(EventCategory.App, "helper_host", hostName); }

        public static EventAction GetNotifyUsersStart() { return new EventAction(EventCategory.Access, "notifyusers_start"); }
        public static EventAction GetNotifyUsersFinish(EventResult result) { return new EventAction(EventCategory.Access, "notifyusers_finish", result); }

        /// <summary>
        /// Approval and Feedback get their own action names, and any other WorkflowType yields
        /// "workflow_undefined". The extension is the label in every case.
        /// </summary>
        public static EventAction GetCreateWorkflow(WorkflowType type, string extension)
        {
            switch (type)
            {
                case WorkflowType.Approval: return new EventAction(EventCategory.Workflows, "workflow_createapproval", extension);
                case WorkflowType.Feedback: return new EventAction(EventCategory.Workflows, "workflow_createfeedback", extension);
            }
            return new EventAction(EventCategory.Workflows, "workflow_undefined", extension);
        }

        /// <summary>
        /// The queue events carry no label and no value.
        /// </summary>
        public static EventAction PauseQueue() { return new EventAction(EventCategory.Queue, "queue_pause"); }

        public static EventAction ResumeQueue() { return new EventAction(EventCategory.Queue, "queue_resume"); }

        public static EventAction RemoveItemFromQueue() { return new EventAction(EventCategory.Queue, "queue_remove_item"); }

        public static EventAction RemoveAllFromQueue() { return new EventAction(EventCategory.Queue, "queue_remove_all"); }

        /// <summary>
        /// A single event with the result as its label; there is no separate start/finish pair.
        /// </summary>
        public static EventAction GetSendForSignature(EventResult result) { return new EventAction(EventCategory.Share, "sendforsignature", result); }

        public static EventAction GetCheckOutStart() { return new EventAction(EventCategory.CheckInCheckOut, "checkout_start"); }
        public static EventAction GetCheckOutFinish(EventResult result) { return new EventAction(EventCategory.CheckInCheckOut, "checkout_finish", result); }

        public static EventAction GetDiscardCheckOutStart() { return new EventAction(EventCategory.CheckInCheckOut, "discardcheckout_start"); }
        public static EventAction GetDiscardCheckOutFinish(EventResult result) { return new EventAction(EventCategory.CheckInCheckOut, "discardcheckout_finish", result); }

        public static EventAction GetCheckInStart() { return new EventAction(EventCategory.CheckInCheckOut, "checkin_start"); }

        public static EventAction GetCheckInFinish(EventResult result) { return new EventAction(EventCategory.CheckInCheckOut, "checkin_finish", result); }

        /// <summary>
        /// The label is optional and stays null when omitted.
        /// </summary>
        public static EventAction GetOpenInMeldaRix(string label = null)
        {
            return new EventAction(EventCategory.View, "open_in_meldarix", label);
        }

        /// <summary>
        /// isShare picks the category and label prefix: Share with "share_", or Request with
        /// "request_". shareActionType picks the suffix: Email gives "email" and any other value
        /// gives "link". For example, isShare false with Email yields Request,
        /// "save_messageoptions", "request_email".
        /// </summary>
        public static EventAction GetSaveMessageOptions(ShareActionType shareActionType, bool isShare)
        {
            if (isShare)
            {
                if (shareActionType == ShareActionType.Email)
                {
                    return new EventAction(EventCategory.Share, "save_messageoptions", "share_email");
                }
                else
                {
                    return new EventAction(EventCategory.Share, "save_messageoptions", "share_link");
                }
            }
            else
            {
                if (shareActionType == ShareActionType.Email)
                {
                    return new EventAction(EventCategory.Request, "save_messageoptions", "request_email");
                }
                else
                {
                    return new EventAction(EventCategory.Request, "save_messageoptions", "request_link");
                }
            }

        }
        #endregion

    }
}
