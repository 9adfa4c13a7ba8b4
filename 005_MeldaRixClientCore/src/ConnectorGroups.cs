using System;

namespace MeldaRix.Client.Core
{
    /// <summary>
    /// Definitions for the various connector groups and help methods for determining connector group.
    /// </summary>
    public static class ConnectorGroups
    {
        /// <summary>
        /// All known connector group IDs.
        /// </summary>
        public static string[] KnownConnectors = {
            NetworkShares, SharePoint, PersonalCloud, ShareConnect, Dropbox,
            Box, OneDrive, GoogleDrive, Office365, SharePoint365, OneDriveBusiness365, Documentum
        };

        /// <summary>
        /// Default network shares connector group ID.
        /// </summary>
        public const string NetworkShares = "c-cifs";

        /// <summary>
        /// SharePoint connector group ID.
        /// </summary>
        public const string SharePoint = "c-sp";

        /// <summary>
        /// Personal cloud connector group ID.
        /// </summary>
        public const string PersonalCloud = "c-pcc";

        /// <summary>
        /// ShareConnect connector group ID.
        /// </summary>
        public const string ShareConnect = "c-shareconnect";

        /// <summary>
        /// Dropbox connector ID.
        /// </summary>
        public const string Dropbox = "c-dropbox";

        /// <summary>
        /// Box connector ID.
        /// </summary>
        public const string Box = "c-box";

        /// <summary>
        /// OneDrive connector ID.
        /// </summary>
        public const string OneDrive = "c-onedrive";

        /// <summary>
        /// Google Drive connector ID.
        /// </summary>
        public const string GoogleDrive = "c-googledrive";

        /// <summary>
        /// Office 365 connector group ID.
        /// </summary>
        public const string Office365 = "c-o365";

        /// <summary>
        /// SharePoint 365 connector ID.
        /// </summary>
        public const string SharePoint365 = "c-sp365";

        /// <summary>
        /// OneDrive for Business 365 connector ID.
        /// </summary>
        public const string OneDriveBusiness365 = "c-odb365";

        /// <summary>
        /// Documentum connector ID.
        /// </summary>
        public const string Documentum = "c-documentum";

        /// <summary>
        /// Determines whether a connector belongs to the personal cloud connector group (Dropbox, Box, OneDrive, Google Drive).
        /// </summary>
        /// <param name="id">Connector ID.</param>
        /// <returns>Whether the connector ID belongs to the personal cloud connector group.</returns>
        public static bool IsPersonalCloudConnector(string id)
        {
            // Comparison ignores case, so "C-DROPBOX" matches. A null id matches nothing and
            // returns false. The group ID "c-pcc" itself is not a member and returns false.
            return String.Equals(Dropbox, id, StringComparison.OrdinalIgnoreCase)
                || String.Equals(Box, id, StringComparison.OrdinalIgnoreCase)
                || String.Equals(OneDrive, id, StringComparison.OrdinalIgnoreCase)
                || String.Equals(GoogleDrive, id, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Determines whether a connector belongs to the Office 365 connector group (SharePoint 365 and OneDrive for Business 365).
        /// </summary>
        /// <param name="id">Connector ID.</param>
        /// <returns>Whether the connector ID belongs to the Office 365 connector group.</returns>
        public static bool IsOffice365Connector(string id)
        {
            // Case-insensitive. Null returns false. The group ID "c-o365" itself is not a member.
            return String.Equals(id, SharePoint365, StringComparison.OrdinalIgnoreCase)
                || String.Equals(id, OneDriveBusiness365, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True for the group IDs themselves, not their members. For example, "c-o365" and "c-pcc"
        /// return true, while "c-sp365" and "c-dropbox" return false. Case is ignored.
        /// </summary>
        public static bool IsCustomGroup(string id) =>
            string.Equals(id, ConnectorGroups.PersonalCloud, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(id, ConnectorGroups.Office365, StringComparison.OrdinalIgnoreCase);
    }
}
