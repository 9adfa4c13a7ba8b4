/*
 * Sorts TransferType values into groups: user initiated, download, upload and sync download. Each
 * test checks a fixed set of members, and any other value gives false.
 */
namespace MeldaRix.Client.Sync
{
    public static class TransferTypeExtensions
    {

        /// <summary>
        /// None counts as user initiated. Of the upload types only ExternalUpload does; Upload and
        /// the sync uploads do not.
        /// </summary>
        public static bool IsUserInitiated(this TransferType val)
        {
            return val == TransferType.Download || val == TransferType.None || val == TransferType.TempDownload ||
                   val == TransferType.ExternalUpload;
        }

        public static bool IsDownload(this TransferType val)
        {
            switch (val)
            {
                case TransferType.Download:
                case TransferType.DownloadSync:
                case TransferType.TempDownload:
                    return true;
            }

            return false;
        }

        public static bool IsUpload(this TransferType val)
        {
            switch (val)
            {
                case TransferType.Upload:
                case TransferType.UploadSync:
                case TransferType.ExternalUpload:
                case TransferType.ExternalUploadSync:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Download counts here along with DownloadSync, but TempDownload does not, unlike in
        /// IsDownload.
        /// </summary>
        public static bool IsSyncDownload(this TransferType val)
        {
            return val == TransferType.Download || val == TransferType.DownloadSync;
        }

    }
}
