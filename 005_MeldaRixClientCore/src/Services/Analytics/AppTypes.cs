/*
 * Holds the settings used to set up an analytics client, and turns menu, management and app enum
 * values into analytics names by asking NameAttribute.ReadName, with the enum's own text given as
 * the default.
 */
namespace MeldaRix.Client.Core.Services.Analytics
{
    public class AnalyticsClientSettings
    {
        public string AppTrackingId { get; set; }

        public string AppName { get; set; }

        public string AppVersion { get; set; }

        public string ClientId { get; set; }

        public ManagementType ManagementType { get; set; }

        public AppType AppType { get; set; }
    }

    public static class AnalyticsExtensions
    {
        public static string GetAnalyticsName(this MenuType menu)
        {
            // Only menu names default to lower case; management and app names keep the enum's
            // casing.
            return NameAttribute.ReadName(menu, menu.ToString().ToLower());
        }

        public static string GetAnalyticsName(this ManagementType mgmt)
        {
            return NameAttribute.ReadName(mgmt, mgmt.ToString());
        }

        public static string GetAnalyticsName(this AppType app)
        {
            return NameAttribute.ReadName(app, app.ToString());
        }
    }
}
