/*
 * Explicitly numbered one to nine, so no member equals the default zero.
 */
namespace MeldaRix.Client.Core.Services.Analytics
{
    public enum CustomDimension
    {
        ManagementType = 1,
        AppCP = 2,
        ApiCP = 3,
        Subdomain = 4,
        Connection = 5,
        MenuType = 6,
        AppType = 7,
        PlanTrack = 8,
        PlanType = 9
    }
}
