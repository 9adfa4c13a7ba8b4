/*
 * Signals a discarded checkout. It carries the file, reports the DiscardCheckOut operation and is
 * also an IDeselectMessage.
 */
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Messages;

namespace MeldaRix.Client.ViewModels.Messages
{
    public class DiscardCheckOutCompleteMessage : IDeselectMessage, IOperationMessage
    {
        public readonly File File;
        public DiscardCheckOutCompleteMessage(File file)
        {
            this.File = file;
        }

        public MeldaRixOperation Operation => MeldaRixOperation.DiscardCheckOut;
    }
}
