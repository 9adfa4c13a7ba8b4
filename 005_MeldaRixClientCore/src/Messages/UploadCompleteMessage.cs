/*
 * Carries the folder into which an upload completed.
 */
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Core.Messages
{
    public class UploadCompleteMessage
    {
        public UploadCompleteMessage(Folder parent)
        {
            Parent = parent;
        }

        public Folder Parent { get; }
    }
}
