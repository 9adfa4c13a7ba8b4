using System;

namespace MeldaRix.Client.Core.Services.Connection
{
    /// <summary>
    /// Different network connection types our app can know about
    /// </summary>
    [Flags]
    public enum ConnectionType
    {
        None = 0,
        Wifi = 1 << 0,
        Cellular = 1 << 1,
        Lan = 1 << 2
    }
}
