/*
 * Choices for a transfer: download, upload, queue either, or cancel.
 */
namespace MeldaRix.Client.Core.Messages
{
    public enum AddToQueueCommand
    {
        Download,
        AddToDownloadQueue,
        Upload,
        AddToUploadQueue,
        Cancelled
    }
}
