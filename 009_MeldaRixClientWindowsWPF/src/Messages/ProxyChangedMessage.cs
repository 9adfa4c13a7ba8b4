namespace MeldaRix.Client.Windows.WPF.Messages
{
    /// <summary>
    /// Sent when the proxy settings change.
    /// </summary>
    public class ProxyChangedMessage
    {
    }
}
