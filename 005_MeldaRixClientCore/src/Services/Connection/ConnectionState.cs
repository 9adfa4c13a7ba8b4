namespace MeldaRix.Client.Core.Services.Connection
{
    /// <summary>
    /// Connection State used by the system
    /// </summary>
    public enum ConnectionState
    {
        Offline,
        Limbo,
        Online
    }
}
