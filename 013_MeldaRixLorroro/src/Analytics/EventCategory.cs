/*
 * Event categories, whose member names are sent as category strings.
 */
namespace MeldaRix.Lorroro.Analytics
{
    public enum EventCategory
    {
        Account,
        AD,
        Rules,
        Processing,
        Zones,
        Misc
    }
}
