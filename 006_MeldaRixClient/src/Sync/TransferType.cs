/*
 * Kinds of transfer: plain and sync uploads and downloads, temporary downloads, external uploads
 * in plain and sync form, and None.
 */
namespace MeldaRix.Client.Sync
{
    public enum TransferType
    {
        Upload,

        Download,

        UploadSync,

        DownloadSync,

        TempDownload,

        ExternalUpload,

        ExternalUploadSync,

        None
    }
}
