/*
 * Carries the local file whose download completed.
 */
using MeldaRix.Client.Sync.AppModel;

namespace MeldaRix.Client.Sync.Messages
{
    public class DownloadItemCompleteMessage
    {
        public DownloadItemCompleteMessage(LocalFile file)
        {
            File = file;
        }

        public LocalFile File { get; }
    }
}
