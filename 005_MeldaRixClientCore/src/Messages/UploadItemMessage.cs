/*
 * Carries the parent of an upload; the uploaded item is optional and defaults to null.
 */
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Core.Messages
{
    public class UploadItemMessage
    {
        public UploadItemMessage(Item parent, Item item = null)
        {
            Parent = parent;
            Item = item;
        }

        public Item Parent { get; }

        public Item Item { get; }
    }
}
