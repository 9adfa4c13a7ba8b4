/*
 * Describes timed analytics measurements. Each EventTiming holds a category, a timing name, a
 * label and a random 16-character Id generated at construction. Both constructors are private, so
 * instances come only from the static creators. Most creators take an EventResult defaulting to
 * Done and turn it into a label through NameAttribute.ReadName, the same way EventAction does.
 * Only the label can change afterwards, through SetLabel, for example to a later result or a zone
 * name from EventAction.ZoneToAnalyticsName.
 */
using System;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Core.Services.Analytics
{
    public class EventTiming
    {
        #region ctor

        /// <summary>
        /// The "N" Guid format gives 32 hex digits with no hyphens, and keeping the first 16 gives
        /// each instance its own identifier. Id appears in ToString but is ignored by
        /// IsEquivalentTo.
        /// </summary>
        public readonly string Id;
        public readonly string Name;
        public readonly EventCategory Category;
        /// <summary>
        /// The only member that can change after construction, through the SetLabel overloads.
        /// </summary>
        public string Label { get; private set; }

        private EventTiming(EventCategory category, string name, string label = null)
        {
            Id = Guid.NewGuid().ToString("N").Substring(0, 16);
            Category = category;
            Name = name;
            Label = label;
        }

        /// <summary>
        /// Maps the result to a label the way EventAction's EventResult constructor does, passing
        /// the lowercased enum name as the second argument.
        /// </summary>
        private EventTiming(EventCategory category, string name, EventResult result) : this(category, name, NameAttribute.ReadName(result, result.ToString().ToLower()))
        {

        }

        #endregion

        #region Util
        /// <summary>
        /// Overwrites the label set at creation. Each later call replaces the previous value.
        /// </summary>
        public void SetLabel(EventResult result)
        {
            Label = NameAttribute.ReadName(result, result.ToString().ToLower());
        }
        /// <summary>
        /// A null zone sets the label to "sf_public", as decided by ZoneToAnalyticsName.
        /// </summary>
        public void SetLabel(Zone storageZone)
        {
            Label = EventAction.ZoneToAnalyticsName(storageZone);
        }
        /// <summary>
        /// Two timings from the same creator are equivalent even when their Ids and labels differ.
        /// null is never equivalent.
        /// </summary>
        public bool IsEquivalentTo(EventTiming t2)
        {
            if (t2 == null)
            {
                return false;
            }
            return Name == t2.Name && Category == t2.Category;
        }
        public override string ToString() //for debugging
        {
            return Category + " - " + Name + " (" + Id + ")";
        }
        #endregion

        #region Static creators
        /// <summary>
        /// The launch timing starts with a null label.
        /// </summary>
        public static EventTiming GetLaunchTiming() { return new EventTiming(EventCategory.App, "launch_timing"); }

        /// <summary>
        /// result defaults to Done, so the label starts as whatever ReadName returns for Done,
        /// unless the caller passes another result or later calls SetLabel.
        /// </summary>
        public static EventTiming GetCreateFolderTiming(EventResult result = EventResult.Done) { return new EventTiming(EventCategory.Create, "createfolder_timing", result); }

        public static EventTiming GetCreateEncryptedEmailTiming(EventResult result = EventResult.Done) { return new EventTiming(EventCategory.Create, "createencryptedemail_timing", result); }

        public static EventTiming GetFolderNavTiming(Zone storageZone) { return new EventTiming(EventCategory.Navigate, "folder_nav_timing", EventAction.ZoneToAnalyticsName(storageZone)); }

        public static EventTiming GetShareByMeldaRixTiming(EventResult result = EventResult.Done) { return new EventTiming(EventCategory.Share, "meldarix_timing", result); }

        public static EventTiming GetShareByEncryptedEmailTiming(EventResult result = EventResult.Done) { return new EventTiming(EventCategory.Share, "encryptedemail_timing", result); }

        public static EventTiming GetViewOnlineFileTiming(EventResult result = EventResult.Done) 
        { 
            return new EventTiming(EventCategory.View, "viewfile_online_finish_timing", result); 
        }

        /// <summary>
        /// The caller supplies the category, so this timing name can appear under different
        /// categories.
        /// </summary>
        public static EventTiming GetAddressBookEnumTiming(EventCategory category, AddressBook addressBook) 
        { return new EventTiming(category, "addressbook_enum_timing", NameAttribute.ReadName(addressBook, addressBook.ToString().ToLower())); }

        /// <summary>
        /// The label comes from ItemType.Link rather than from a result.
        /// </summary>
        public static EventTiming GetShareByCopyLinkTiming() { return new EventTiming(EventCategory.Share, "link_fetch_timing", NameAttribute.ReadName(ItemType.Link, ItemType.Link.ToString().ToLower())); }

        public static EventTiming GetAddUserTiming(EventResult result = EventResult.Done) { return new EventTiming(EventCategory.Access, "adduser_timing", result); }

        /// <summary>
        /// Shares the name "meldarix_timing" with GetShareByMeldaRixTiming. IsEquivalentTo tells
        /// the two apart only by Category.
        /// </summary>
        public static EventTiming GetRequestTiming(EventResult result = EventResult.Done) { return new EventTiming(EventCategory.Request, "meldarix_timing", result); }

        public static EventTiming GetExternalAppTiming(EventResult result = EventResult.Done) { return new EventTiming(EventCategory.External, "ext_app_timing", result); }

        public static EventTiming GetEditUserTiming(EventResult result = EventResult.Done) { return new EventTiming(EventCategory.Access, "edituser_timing", result); }

        public static EventTiming GetConnectorAccountLinkTiming(EventResult result = EventResult.Done) { return new EventTiming(EventCategory.Account, "connectoraccount_link_timing", result); }

        public static EventTiming GetConnectorAccountUnlinkTiming(EventResult result = EventResult.Done) { return new EventTiming(EventCategory.Account, "connectoraccount_unlink_timing", result); }

        public static EventTiming GetAddAccountTiming(EventResult result = EventResult.Done) { return new EventTiming(EventCategory.Account, "addaccount_timing", result); }

        public static EventTiming GetSelectAccountTiming(EventResult result = EventResult.Done) { return new EventTiming(EventCategory.Account, "selectaccount_timing", result); }

        public static EventTiming GetDeleteAccountTiming(EventResult result = EventResult.Done) { return new EventTiming(EventCategory.Account, "deleteaccount_timing", result); }

        public static EventTiming GetLogoutAccountTiming(EventResult result = EventResult.Done) { return new EventTiming(EventCategory.Account, "logoutaccount_timing", result); }

        public static EventTiming GetCopyItemTiming(EventResult result = EventResult.Done) { return new EventTiming(EventCategory.Transfer, "copy_item_timing", result); }

        public static EventTiming GetMoveItemTiming(EventResult result = EventResult.Done) { return new EventTiming(EventCategory.Transfer, "move_item_timing", result); }

        public static EventTiming GetDeleteItemTiming(EventResult result = EventResult.Done) { return new EventTiming(EventCategory.Delete, "deleteitem_timing", result); }

        public static EventTiming GetRenameTiming(EventResult result = EventResult.Done) { return new EventTiming(EventCategory.Update, "rename_timing", result); }

        public static EventTiming GetNotifyUsersTiming(EventResult result = EventResult.Done) { return new EventTiming(EventCategory.Access, "notifyusers_timing", result); }
        #endregion
    }
}
