/*
 * Identifies the icon for an item: folder and storage location kinds first, then file types after
 * the File icons marker, ending with Unknown and RequestList.
 */
namespace MeldaRix.Client.Core
{
    public enum ItemIconId
    {
        /// <summary>
        /// Values are implicit and start at zero here, so inserting a member shifts every later
        /// number, which matters wherever these values are stored.
        /// </summary>
        Folder,
        Note,
        Favorites,
        FileBox,
        MyFilesAndFolders,
        AllShared,
        NetworkShares,
        SharePoint,
        PersonalCloud,
        Office365,
        ShareConnect,
        Box,
        Dropbox,
        OneDrive,
        GoogleDrive,
        SharePoint365,
        OneDriveBusiness365,
        Documentum,
        WindowsDrive,
        MacDrive,

        // File icons
        AdobeIllustrator,
        AdobeAir,
        Audio,
        Code,
        Dwg,
        Eps,
        Excel,
        Flash,
        AdobeIndesign,
        Key,
        Mdb,
        Mpp,
        Movie,
        Npp,
        Numbers,
        Nwc,
        Nwd,
        Nwf,
        Pages,
        Pdf,
        Picture,
        PowerPoint,
        AdobePhotoshop,
        Publisher,
        Qbb,
        Qbw,
        Rvt,
        Txt,
        Link,
        Vsd,
        Word,
        Zip,
        Unknown,
        RequestList
    }
}
