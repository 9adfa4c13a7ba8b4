using System.Collections.Generic;
using System.IO;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Core.Messages
{
    public class AddToDownloadQueueMessage : IDeselectMessage
    {
        public IEnumerable<Item> Items { get; set; }
        public AddToQueueCommand? Command { get; set; }
    }

    public struct FileToQueue
    {
        public Stream FileStream { get; set; }
        public string FileName { get; set; }
        //set by clients if they want to override the description, otherwise the description will be set at upload time
        public string FileDescription { get; set; }
        public bool ForceOverwrite { get; set; }
        public bool ForceUnique { get; set; }
    }
}
