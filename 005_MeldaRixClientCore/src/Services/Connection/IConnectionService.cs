/*
 * Connectivity contract: raises ConnectionChanged, holds a settable ConnectionCapability set, and
 * answers whether a connection, a ConnectionType or a capability is available, including per user.
 */
using System;

namespace MeldaRix.Client.Core.Services.Connection
{
    public interface IConnectionService
    {
        event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

        ConnectionCapability ConnectionCapabilities { get; set; }

        bool IsConnected();

        bool IsConnectionTypeAvailable(ConnectionType type);

        bool UserAllowsForConnectionCapability(ConnectionCapability requiredCapability, Object user);

        bool ConnectionCapabilityAvailable(ConnectionCapability connectionCapability);

        void EvaluateConnectionState();
    }
}
