using MeldaRix.Client.Sync;

namespace MeldaRix.Client.Windows.WPF.Messages
{
    /// <summary>
    /// Sent when items are added to the transfer queue.
    /// </summary>
    public class ItemsAddedToQueueMessage
    {
        public ItemsAddedToQueueMessage(TransferType type, int count)
        {
            Type = type;
            Count = count;
        }

        public TransferType Type { get; }
        public int Count { get; }
    }
}
