/*
 * Signals that a file was checked in. As an IOperationMessage it reports CheckIn, and it is also
 * an IDeselectMessage.
 */
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Messages;

namespace MeldaRix.Client.ViewModels.Messages
{
    public class CheckInCompleteMessage : IDeselectMessage, IOperationMessage
    {
        public readonly File File;
        public CheckInCompleteMessage(File file)
        {
            this.File = file;
        }

        public MeldaRixOperation Operation => MeldaRixOperation.CheckIn;
    }
}
