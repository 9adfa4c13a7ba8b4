/*
 * Exposes the notifier's four app lifecycle events and its unhandled-exception event; within this
 * class they are raised only by DummyInvoker.
 */
using System;
namespace MeldaRix.Client.Services
{
    public class MobileAppEventNotifierStub : IMobileAppEventNotifier
    {
        public event EventHandler ApplicationLaunching;
        public event EventHandler ApplicationActivated;
        public event EventHandler ApplicationDeactivated;
        public event EventHandler ApplicationClosing;
        public event EventHandler<ExceptionEventArgs> ApplicationUnhandledException;

        /// <summary>
        /// Raises each event once, in declaration order; the null-conditional calls skip events
        /// with no subscribers.
        /// </summary>
        void DummyInvoker()
        {
            ApplicationLaunching?.Invoke(this, EventArgs.Empty);
            ApplicationActivated?.Invoke(this, EventArgs.Empty);
            ApplicationDeactivated?.Invoke(this, EventArgs.Empty);
            ApplicationClosing?.Invoke(this, EventArgs.Empty);
            // The arguments wrap null instead of an actual exception.
            ApplicationUnhandledException?.Invoke(this, new ExceptionEventArgs(null));
        }

    }
}
