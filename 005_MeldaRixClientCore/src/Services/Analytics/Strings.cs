/*
 * Holds the fixed lowercase text values the analytics code reports, grouped by kind: storage
 * zones, plan types, connections, management types, top folders, address books, event action
 * names, timing names, labels, tutorial sources and app types. All are internal constants, so only
 * this assembly can reach them, and the compiler substitutes each value into the code that uses
 * it. NewSession chooses PLANTYPE_TRIAL or PLANTYPE_PAID from Account.IsFreeTrial when it sets the
 * plan-type dimension.
 */
namespace MeldaRix.Client.Core.Services.Analytics
{
    /// <summary>
    /// Has no instance state, so members are read as Strings.NAME without creating an object. Some
    /// values repeat across groups: STORAGEZONE_CIFS and TOPFOLDER_CIFS are both "szc_cifs",
    /// STORAGEZONE_SP and TOPFOLDER_SP are both "szc_sp", and LABEL_MOVE and LABEL_EXT_MOVE are
    /// both "move", so a receiver cannot tell these apart by value alone. CONNECTION_WIFICELLULAR
    /// joins two connection names with "+", the same separator NameAttribute.ReadName puts between
    /// flag names. Many action names come as "_start"/"_finish" pairs, and several share a stem
    /// with a timing name, such as "adduser_start" with "adduser_timing".
    /// </summary>
    public class Strings
    {
        /// <summary>
        ///     Used in place of storage zone singleton strings.
        /// </summary>
        internal const string STORAGEZONE_PUBLIC = "sf_public",
            STORAGEZONE_PRIVATE = "sf_private",
            STORAGEZONE_CIFS = "szc_cifs",
            STORAGEZONE_SP = "szc_sp",
            STORAGEZONE_AZURE = "szc_azure",
            STORAGEZONE_BOX = "szc_box",
            STORAGEZONE_DROPBOX = "szc_dropbox",
            STORAGEZONE_EXCHANGE = "szc_exchange",
            STORAGEZONE_GOOGLEDRIVE = "szc_googledrive",
            STORAGEZONE_ONEDRIVE = "szc_onedrive",
            STORAGEZONE_GENERIC = "szc_generic";

        /// <summary>
        ///     Used in place of TRACK_TRIAL/TRACK_PAID
        /// </summary>
        internal const string PLANTYPE_TRIAL = "trial",
            PLANTYPE_PAID = "paid";

        /// <summary>
        ///     Used in place of CONNECTION_ONLINE/CONNECTION_OFFLINE/CONNECTION_WIFI/CONNECTION_CELLULAR/CONNECTION_WIFI_CELLULAR
        /// </summary>
        internal const string CONNECTION_ONLINE = "online",
            CONNECTION_OFFLINE = "offline",
            CONNECTION_WIFI = "wifi",
            CONNECTION_CELLULAR = "cellular",
            CONNECTION_WIFICELLULAR = "wifi+cellular";

        /// <summary>
        ///     Used in place of MANAGEMENT_TYPE_APPSTORE/MANAGEMENT_TYPE_MDX/MANAGEMENT_TYPE_MDM
        /// </summary>
        internal const string
            MANAGEMENT_TYPE_APPSTORE = "appstore",
            MANAGEMENT_TYPE_MDX = "mdx",
            MANAGEMENT_TYPE_MDM = "mdm";

        /// <summary>
        ///     Used in place of TOP_FOLDER_MYFILES/TOP_FOLDER_FILEBOX/TOP_FOLDER_SHARED/TOP_ITEM_FAVORITE/TOP_ITEM_CONNECTORS.
        /// </summary>
        internal const string TOPFOLDER_MYFILES = "top_myfiles",
            TOPFOLDER_FILEBOX = "top_filebox",
            TOPFOLDER_SHARED = "top_allshared",
            TOPFOLDER_FAVORITES = "top_favorites",
            TOPFOLDER_CONNECTORS = "top_connectors",
            TOPFOLDER_CIFS = "szc_cifs",
            TOPFOLDER_SP = "szc_sp";

        /// <summary>
        ///     Used in place of ADDRESSBOOK_INTERNAL/ADDRESSBOOK_SHARED/ADDRESSBOOK_DISTGROUP/ADDRESSBOOK_DEVICE.
        /// </summary>
        internal const string ADDRESSBOOK_PERSONAL = "sf_personal",
            ADDRESSBOOK_SHARED = "sf_shared",
            ADDRESSBOOK_DISTGROUP = "sf_distgroup",
            ADDRESSBOOK_DEVICE = "device";

        /// <summary>
        ///     Used in place of analytics event action names.
        /// </summary>
        internal const string ACTIONNAME_LAUNCH = "launch_start",
            ACTIONNAME_LAUNCH_FINISH = "launch_finish",
            ACTIONNAME_EXIT = "exit",
            ACTIONNAME_FTULOGIN = "ftuaddaccount",
            ACTIONNAME_BACKGROUND = "enter_background",
            ACTIONNAME_FOREGROUND = "enter_foreground",
            ACTIONNAME_CREATEFOLDER = "createfolder_start",
            ACTIONNAME_CREATEFOLDER_FINISH = "createfolder_finish",
            ACTIONNAME_CREATEENCRYPTEDEMAIL = "createencryptedemail_start",
            ACTIONNAME_CREATEENCRYPTEDEMAIL_FINISH = "createencryptedemail_finish",
            ACTIONNAME_CONNECTIONCHANGED = "connection_changed",
            ACTIONNAME_CELLTRANSFERALLOWED = "cellular_transfer_allowed",
            ACTIONNAME_TOPFOLDER = "topfolder",
            ACTIONNAME_PIN_ENABLED_ADMIN = "pinpasscode_enabled_admin",
            ACTIONNAME_PIN_ENABLED_USER = "pinpasscode_enabled_user",
            ACTIONNAME_PIN_DISABLED = "pinpasscode_disabled",
            ACTIONNAME_MELDARIX = "meldarix_start",
            ACTIONNAME_MELDARIX_FINISH = "meldarix_finish",
            ACTIONNAME_RECIPIENTS = "recipients",
            ACTIONNAME_ADDRESSBOOK = "addressbook",
            ACTIONNAME_LINK = "link",
            ACTIONNAME_ENCRYPTEDEMAIL = "encryptedemail_start",
            ACTIONNAME_ENCRYPTEDEMAIL_FINISH = "encryptedemail_finish",
            ACTIONNAME_ADDUSER = "adduser_start",
            ACTIONNAME_ADDUSER_FINISH = "adduser_finish",
            ACTIONNAME_UPLOADFILE = "uploadfile_start",
            ACTIONNAME_UPLOADFILE_FINISH = "uploadfile_finish",
            ACTIONNAME_EXTERNALAPP_START = "ext_app_start",
            ACTIONNAME_EXTERNALAPP_FINISH = "ext_app_finish",
            ACTIONNAME_DOWNLOAD_ONDEMAND_START = "downloadfile_start_ondemand",
            ACTIONNAME_DOWNLOAD_ONDEMAND_FINISH = "downloadfile_finish_ondemand",
            ACTIONNAME_DOWNLOAD_SYNC_START = "downloadfile_start_sync",
            ACTIONNAME_DOWNLOAD_SYNC_FINISH = "downloadfile_finish_sync",
            ACTIONNAME_DOWNLOAD_EXTERNAL_START = "downloadfile_start_external",
            ACTIONNAME_DOWNLOAD_EXTERNAL_FINISH = "downloadfile_finish_external",
            ACTIONNAME_ADDFAVORITE = "addfavorite",
            ACTIONNAME_REMOVEFAVORITE = "removefavorite",
            ACTIONNAME_EDITUSER = "edituser_start",
            ACTIONNAME_EDITUSER_FINISH = "edituser_finish",
            ACTIONNAME_DELETEUSER = "deleteuser",
            ACTIONNAME_ADDTOSYNC = "addtosync",
            ACTIONNAME_REMOVEFROMSYNC = "removefromsync",
            ACTIONNAME_REMOVECACHEDFILES = "removecachedfiles",
            ACTIONNAME_CONNECTORACCOUNT_LINK_START = "connectoraccount_link_start",
            ACTIONNAME_CONNECTORACCOUNT_LINK_FINISH = "connectoraccount_link_finish",
            ACTIONNAME_CONNECTORACCOUNT_UNLINK_START = "connectoraccount_unlink_start",
            ACTIONNAME_CONNECTORACCOUNT_UNLINK_FINISH = "connectoraccount_unlink_finish",
            ACTIONNAME_ADDACCOUNT_START = "addaccount_start",
            ACTIONNAME_ADDACCOUNT_FINISH = "addaccount_finish",
            ACTIONNAME_SELECTACCOUNT_START = "selectaccount_start",
            ACTIONNAME_SELECTACCOUNT_FINISH = "selectaccount_finish",
            ACTIONNAME_DELETEACCOUNT_START = "deleteaccount_start",
            ACTIONNAME_DELETEACCOUNT_FINISH = "deleteaccount_finish",
            ACTIONNAME_LOGOUTACCOUNT_START = "logoutaccount_start",
            ACTIONNAME_LOGOUTACCOUNT_FINISH = "logoutaccount_finish",
            ACTIONNAME_COPY_ITEM_START = "copy_item_start",
            ACTIONNAME_COPY_ITEM_FINISH = "copy_item_finish",
            ACTIONNAME_MOVE_ITEM_START = "move_item_start",
            ACTIONNAME_MOVE_ITEM_FINISH = "move_item_finish",
            ACTIONNAME_DELETEITEM_START = "deleteitem_start",
            ACTIONNAME_DELETEITEM_FINISH = "deleteitem_finish",
            ACTIONNAME_DELETEVERSION_START = "deleteversion_start",
            ACTIONNAME_DELETEVERSION_FINISH = "deleteversion_finish",
            ACTIONNAME_DOWNLOADVERSION_START = "downloadversion_start",
            ACTIONNAME_DOWNLOADVERSION_FINISH = "downloadversion_finish",
            ACTIONNAME_MEDIASELECT = "select",
            ACTIONNAME_MEDIACAPTURE = "capture",
            ACTIONNAME_VIEWONLINE_START = "viewfile_online_start",
            ACTIONNAME_VIEWONLINE_FINISH = "viewfile_online_finish",
            ACTIONNAME_VIEWONLINE_RENDERISSUE = "viewfile_renderissue",
            ACTIONNAME_VIEWVERSIONS = "viewversions",
            ACTIONNAME_RENAME_START = "rename_start",
            ACTIONNAME_RENAME_FINISH = "rename_finish",
            ACTIONNAME_DOUBLECLICK_OPENEDIT = "doubleclick_openedit",
            ACTIONNAME_DOUBLECLICK_PREVIEW = "doubleclick_preview",
            ACTIONNAME_OPENEDIT_START = "openedit_start",
            ACTIONNAME_OPENEDIT_LAUNCHAPP = "openedit_launchapp",
            ACTIONNAME_OPENEDIT_FINISH = "openedit_finish",
            ACTIONNAME_TUTORIAL_START = "tutorial_start",
            ACTIONNAME_TUTORIAL_FINISH = "tutorial_finish",
            ACTIONNAME_JUMPLIST = "jumplist",
            ACTIONNAME_UPGRADE_AVAILABLE = "upgrade_available",
            ACTIONNAME_UPGRADE_START = "upgrade_start",
            ACTIONNAME_UPGRADE_STARTDELAY = "upgrade_startdelay",
            ACTIONNAME_UPGRADE_FINISH = "upgrade_finish",
            ACTIONNAME_HELPER_MODE = "helper_mode",
            ACTIONNAME_HELPER_HOST = "helper_host",
            ACTIONNAME_NOTIFYUSERS_START = "notifyusers_start",
            ACTIONNAME_NOTIFYUSERS_FINISH = "notifyusers_finish",
            ACTIONNAME_BIOMETRICSENABLED = "biometrics_enabled",
            ACTIONNAME_BIOMETRICSDISABLED = "biometrics_disabled",
            ACTIONNAME_WORKFLOW_CREATEAPPROVAL = "workflow_createapproval",
            ACTIONNAME_WORKFLOW_CREATEFEEDBACK = "workflow_createfeedback",
            ACTIONNAME_QUEUE_PAUSE = "queue_pause",
            ACTIONNAME_QUEUE_RESUME = "queue_resume",
            ACTIONNAME_QUEUE_REMOVE_ITEM = "queue_remove_item",
            ACTIONNAME_QUEUE_REMOVE_ALL = "queue_remove_all",
            ACTIONNAME_SENDFORSIGNATURE = "sendforsignature",
            ACTIONNAME_CHECKOUT_START = "checkout_start",
            ACTIONNAME_CHECKOUT_FINISH = "checkout_finish",
            ACTIONNAME_DISCARDCHECKOUT_START = "discardcheckout_start",
            ACTIONNAME_DISCARDCHECKOUT_FINISH = "discardcheckout_finish",
            ACTIONNAME_CHECKIN_START = "checkin_start",
            ACTIONNAME_CHECKIN_FINISH = "checkin_finish",
            ACTIONNAME_OPENINMELDARIX = "open_in_meldarix",
            ACTIONNAME_SAVE_MESSAGEOPTIONS = "save_messageoptions";

        /// <summary>
        ///     Used in place of analytics timing names.
        /// </summary>
        internal const string TIMING_LAUNCH = "launch_timing",
            TIMING_CREATEFOLDER = "createfolder_timing",
            TIMING_CREATEENCRYPTEDEMAIL = "createencryptedemail_timing",
            TIMING_FOLDERNAV = "folder_nav_timing",
            TIMING_MELDARIX = "meldarix_timing",
            TIMING_ADDRESSBOOKENUM = "addressbook_enum_timing",
            TIMING_LINKFETCH = "link_fetch_timing",
            TIMING_ENCRYPTEDEMAIL = "encryptedemail_timing",
            TIMING_ADDUSER = "adduser_timing",
            TIMING_EXTERNALAPP = "ext_app_timing",
            TIMING_EDITUSER = "edituser_timing",
            TIMING_CONNECTORACCOUNT_LINK = "connectoraccount_link_timing",
            TIMING_CONNECTORACCOUNT_UNLINK = "connectoraccount_unlink_timing",
            TIMING_ADDACCOUNT = "addaccount_timing",
            TIMING_SELECTACCOUNT = "selectaccount_timing",
            TIMING_DELETEACCOUNT = "deleteaccount_timing",
            TIMING_LOGOUTACCOUNT = "logoutaccount_timing",
            TIMING_COPY_ITEM = "copy_item_timing",
            TIMING_MOVE_ITEM = "move_item_timing",
            TIMING_DELETEITEM = "deleteitem_timing",
            TIMING_VIEWONLINE = "viewfile_online_finish_timing",
            TIMING_RENAME = "rename_timing",
            TIMING_NOTIFYUSERS = "notifyusers_timing";

        /// <summary>
        ///     Used in place of generalized label names.
        /// </summary>
        internal const string LABEL_DIRECT = "direct",
            LABEL_HELPER = "helper",
            LABEL_YES = "yes",
            LABEL_NO = "no",
            LABEL_PIN = "pin",
            LABEL_PASSCODE = "passcode",
            LABEL_DONE = "done",
            LABEL_QUIT = "quit",
            LABEL_ERROR = "error",
            LABEL_MOVE = "move",
            LABEL_COPY = "copy",
            LABEL_PHOTO = "photo",
            LABEL_VIDEO = "video",
            LABEL_AUDIO = "audio",
            LABEL_SHARE = "share",
            LABEL_REQUEST = "request",
            LABEL_SEARCH = "search",
            LABEL_FOLDER = "folder",
            LABEL_AUTO = "auto",
            LABEL_USER = "user",
            LABEL_HOURS = "hours",
            LABEL_COUNT = "count";

        /// <summary>
        ///     Used in place of external app defaults.
        /// </summary>
        internal const string LABEL_EXT_IMPORT = "import",
            LABEL_EXT_EXPORT = "export",
            LABEL_EXT_OPEN = "open",
            LABEL_EXT_OPEN_SHARE = "open_share",
            LABEL_EXT_MOVE = "move";

        /// <summary>
        ///     Used in place of share success defaults.
        /// </summary>
        internal const string LABEL_SHARE_EMAIL = "share_email",
            LABEL_SHARE_LINK = "share_link";

        /// <summary>
        ///     Used in place of request found defaults.
        /// </summary>
        internal const string LABEL_REQUEST_EMAIL = "request_email",
            LABEL_REQUEST_LINK = "request_link";

        /// <summary>
        ///     Used in place of tutorial defaults.
        /// </summary>
        internal const string TUTORIAL_INITIAL_LOGIN = "initial_login",
            TUTORIAL_USER_INITIATED = "user_initiated";

        /// <summary>
        /// App-type tags: "main", two tags ending in "_ext", and platform tags that start with
        /// "desk_" or "phone_". Names and values do not always line up. APP_TYPE_DRIVERMAPPER is
        /// "desk_drivemap", APP_TYPE_SFWINDOWS is "desk_sfwin", and APP_TYPE_SYNC_ODS is
        /// "desk_ods", so when tracing a reported value back to its constant, search by the value
        /// as well as the name.
        /// </summary>
        internal const string APP_TYPE_MAIN = "main",
            APP_TYPE_FILE_EXTENSION = "file_ext",
            APP_TYPE_DOC_EXTENSION = "doc_ext",
            APP_TYPE_DESKTOPAPP = "desk_app",
            APP_TYPE_DRIVERMAPPER = "desk_drivemap",
            APP_TYPE_SYNC = "desk_sync",
            APP_TYPE_SYNC_ODS = "desk_ods",
            APP_TYPE_OLP = "desk_olp",
            APP_TYPE_PRINT = "desk_print",
            APP_TYPE_DESKTOPRT = "desk_rt",
            APP_TYPE_DESKTOPUWP = "desk_uwp",
            APP_TYPE_PHONEUWP = "phone_uwp",
            APP_TYPE_SFWINDOWS = "desk_sfwin";

    }
}
