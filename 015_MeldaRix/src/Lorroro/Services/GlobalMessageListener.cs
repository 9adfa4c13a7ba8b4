/*
 * Reacts to proxy-change messages by reporting the change to the logging provider and asking the
 * connection service to re-evaluate the connection state.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Serilog.Events;
using MeldaRix.Client.Core.Services.Connection;
using MeldaRix.Client.Windows.Umt.Core.Services.Logging;
using MeldaRix.Client.Windows.WPF.Messages;
using MeldaRix.Client.Windows.WPF.Services;

namespace MeldaRix.Lorroro.Services
{
    public class GlobalMessageListener : GlobalMessageListenerBase
    {
        public GlobalMessageListener(SimpleIoc serviceLocator, IMessenger messenger) : base(serviceLocator, messenger)
        {
        }

        /// <summary>
        /// Both services are looked up on each call rather than held. The null-conditional calls
        /// skip a step if its lookup returns null, and logging happens before re-evaluation.
        /// </summary>
        public override void ProxyChangedMessageHandler(ProxyChangedMessage message)
        {
            // ReSharper disable once ConstantConditionalAccessQualifier
            Client.ViewModels.ServiceLocator.Current.GetInstance<IUmtLoggingProvider>()?.Report("Proxy Changed", LogEventLevel.Information);
            // ReSharper disable once ConstantConditionalAccessQualifier
            Client.ViewModels.ServiceLocator.Current.GetInstance<IConnectionService>()?.EvaluateConnectionState();
        }
    }
}
