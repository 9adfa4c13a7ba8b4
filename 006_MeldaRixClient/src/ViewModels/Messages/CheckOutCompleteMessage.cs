/*
 * Signals that a file was checked out. It exposes the file read-only, reports CheckOut as its
 * operation and is also an IDeselectMessage.
 */
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Messages;

namespace MeldaRix.Client.ViewModels.Messages
{
    public class CheckOutCompleteMessage : IDeselectMessage, IOperationMessage
    {
        private readonly File file;

        public CheckOutCompleteMessage(File file)
        {
            this.file = file;
        }

        public File File => this.file;
        public MeldaRixOperation Operation => MeldaRixOperation.CheckOut;
    }
}
