/*
 * Describes files to upload into ParentFolder. The constructor presets Command to
 * AddToUploadQueue, so senders only fill in the folder and items.
 */
using System.Collections.Generic;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Core.Messages
{
    public class AddToUploadQueueMessage 
    {
        public Folder ParentFolder { get; set; }
        public IEnumerable<FileToQueue> ItemsToAdd { get; set; }
        public AddToQueueCommand? Command { get; set; }

        public AddToUploadQueueMessage() {
            Command = AddToQueueCommand.AddToUploadQueue;
        }
    }
}
