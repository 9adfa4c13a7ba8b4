/*
 * Defines the data carried by a connectivity change and a connection service that reports itself
 * as always connected. Every availability and capability check returns true, and
 * EvaluateConnectionState does nothing. The event therefore fires only when a caller invokes
 * RaiseConnectionChanged.
 */
using System;

namespace MeldaRix.Client.Core.Services.Connection
{
    public class ConnectionChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
        public ConnectionType NewConnectionType { get; set; }
        public ConnectionType PreviousConnectionType { get; set; }
        public ConnectionCapability ConnectionCapabilities { get; set; }
    }

    public class ConnectionServiceStub : IConnectionService
    {
        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

        public ConnectionCapability ConnectionCapabilities { get; set; }

        public bool IsConnected()
        {
            return true;
        }

        public bool IsConnectionTypeAvailable(ConnectionType type)
        {
            return true;
        }

        public bool UserAllowsForConnectionCapability(ConnectionCapability requiredCapability, Object user)
        {
            return true;
        }

        public bool ConnectionCapabilityAvailable(ConnectionCapability connectionCapability)
        {
            return true;
        }

        public void EvaluateConnectionState()
        {
        }

        public void RaiseConnectionChanged()
        {
            // The arguments keep their default values: IsConnected reads false, the connection
            // types are defaults, and this service's ConnectionCapabilities value is not copied
            // in.
            this.ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs());
        }
    }
}
