/*
 * Top-level categories for analytics events, matching the prefixes used in EventAction.
 */
namespace MeldaRix.Client.Windows.Umt.Core.Analytics
{
    public enum EventCategory
    {
        Account,
        AD,
        Rules,
        Processing,
        Misc,
        Search
    }
}
