using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using MeldaRix.Client.Services;
using MeldaRix.Client.Windows.WPF.Messages;

namespace MeldaRix.Client.Windows.WPF.Services
{
    /// <summary>
    /// The Windows client's app-wide message listener: the client listener plus proxy changes.
    /// </summary>
    public class GlobalMessageListenerBase : GlobalMessageListener
    {
        public GlobalMessageListenerBase(SimpleIoc serviceLocator, IMessenger messenger) : base(serviceLocator, messenger)
        {
            Messenger.Register<ProxyChangedMessage>(this, ProxyChangedMessageHandler);
        }

        public virtual void ProxyChangedMessageHandler(ProxyChangedMessage message)
        {
        }
    }
}
