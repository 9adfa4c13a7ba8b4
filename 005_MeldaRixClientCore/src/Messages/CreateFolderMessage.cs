/*
 * Carries the parent folder in which a folder is to be created.
 */
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Core.Messages
{
    public class CreateFolderMessage
    {
        public CreateFolderMessage(Folder parent)
        {
            Parent = parent;
        }

        public Folder Parent { get; }
    }
}
