/*
 * Connection modes for analytics, each with a Name attribute string; WiFiCellular is its own
 * member, not a flag combination of WiFi and Cellular.
 */
namespace MeldaRix.Client.Core.Services.Analytics
{
    /// <summary>
    /// User connection mode.
    /// </summary>
    public enum ConnectionMode
    {
        [Name("online")]
        Online,

        [Name("offline")]
        Offline,

        [Name("wifi")]
        WiFi,

        [Name("cellular")]
        Cellular,

        [Name("wifi+cellular")]
        WiFiCellular
    }
}
