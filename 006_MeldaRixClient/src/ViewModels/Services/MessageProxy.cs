/*
 * Implements IMessageProxy by passing each message, with or without a token, to Messenger.Current.
 */
using MeldaRix.Client.Core.Services;

namespace MeldaRix.Client.ViewModels.Services
{
    public class MessageProxy : IMessageProxy
    {
        public void Send<T>(T message)
        {
            Messenger.Current.Send(message);
        }

        public void Send<T>(T message, object token)
        {
            Messenger.Current.Send(message, token);
        }
    }
}
