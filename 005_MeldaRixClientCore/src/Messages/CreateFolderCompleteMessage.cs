/*
 * Carries a newly created folder together with the parent it was created under.
 */
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Core.Messages
{
    public class CreateFolderCompleteMessage
    {
        public CreateFolderCompleteMessage(Folder parent, Folder folder)
        {
            Parent = parent;
            Folder = folder;
        }

        public Folder Parent { get; }

        public Folder Folder { get; }
    }
}
