using System;

namespace MeldaRix.Client.Core
{
    /// <summary>
    /// Connector provider identifiers. The icon map builds keys as "c-" plus these values, so
    /// changing one also changes its icon lookup key.
    /// </summary>
    public static class Providers
    {
        /// <summary>
        /// Not referenced by the icon map. Folders from this provider get the plain Folder icon
        /// unless they match another rule.
        /// </summary>
        public const string MeldaRix = "sf";
        public const string ZeroKnowledge = "proxyservice";
        public const string NetworkShares = "cifs";
        public const string SharePoint = "sp";

        public const string ShareConnect = "shareconnect";
        public const string Dropbox = "dropbox";
        public const string Box = "box";
        public const string OneDrive = "onedrive";
        public const string GoogleDrive = "googledrive";

        public const string SharePoint365 = "sp365";
        public const string OneDriveBusiness365 = "odb365";
        public const string Documentum = "documentum";

        /// <summary>
        /// Returns true if the given provider is one of the "Personal Cloud" connector providers.
        /// </summary>
        public static bool IsPersonalCloudConnector(this string provider) =>
            string.Equals(Dropbox, provider, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(Box, provider, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(OneDrive, provider, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(GoogleDrive, provider, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Returns true if the given provider is one of the "Office 365" connector providers.
        /// </summary>
        public static bool IsOffice365Connector(this string provider) =>
            string.Equals(SharePoint365, provider, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(OneDriveBusiness365, provider, StringComparison.OrdinalIgnoreCase);

    }
}
