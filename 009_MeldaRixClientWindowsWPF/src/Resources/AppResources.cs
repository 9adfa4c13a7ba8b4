/*
 * User-facing message strings and an image uri for the WPF client. Download_CannotAccessFolder
 * holds a {0} placeholder that string.Format fills with the item name.
 */
using System;

namespace MeldaRix.Client.Windows.WPF.Resources
{
    public static class AppResources
    {
        public static string Download_CannotAccessFolder => "\"{0}\" cannot be downloaded.";
        public static string Download_PathTooLong => "Some items were not downloaded because their path is too long.";
        public static string TreeView_Favorites_Upload => "You cannot upload to Favorites.";
        public static string TreeView_NoPermission => "You do not have permission to use this folder.";
        public static string TreeView_NoPermission_Upload => "You do not have permission to upload to this folder.";
    }

    public static class ImageResources
    {
        /// <summary>
        /// Pack uri that loads the image from the resources of the MeldaRix.Client.Windows.WPF
        /// assembly; a new Uri is created on each access.
        /// </summary>
        public static Uri GroupAvatar => new Uri("pack://application:,,,/MeldaRix.Client.Windows.WPF;component/Images/group.png");
    }
}
