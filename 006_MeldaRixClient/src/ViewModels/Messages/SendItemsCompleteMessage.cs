/*
 * Signals that items were sent. It carries the items as a read-only collection and a flag that
 * says whether a message should be shown, true by default, and it is also an IDeselectMessage.
 */
using System.Collections.Generic;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Messages;

namespace MeldaRix.Client.ViewModels.Messages
{
    public class SendItemsCompleteMessage : IDeselectMessage
    {
        public SendItemsCompleteMessage([NotNull] IReadOnlyCollection<Item> items, bool shouldDisplayMessage = true)
        {
            this.Items = items;
            ShouldDisplayMessage = shouldDisplayMessage;
        }

        [NotNull] public IReadOnlyCollection<Item> Items { get; }
        public bool ShouldDisplayMessage { get; }
    }
}
