/*
 * Signals a finished refresh and carries no data beyond the Refresh operation value.
 */
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Messages;

namespace MeldaRix.Client.ViewModels.Messages
{
    public class RefreshCompleteMessage : IOperationMessage
    {
        public MeldaRixOperation Operation => MeldaRixOperation.Refresh;
    }
}
