/*
 * Message reporting, through one flag, whether clearing the offline cache removed any files.
 */
namespace MeldaRix.Client.Messages
{
    public class OfflineCacheClearedMessage
    {
        public bool FilesRemoved { get; private set; }

        public OfflineCacheClearedMessage(bool filesRemoved)
        {
            this.FilesRemoved = filesRemoved;
        }
    }
}
