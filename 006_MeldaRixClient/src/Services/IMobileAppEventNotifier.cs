/*
 * Adds no members to IAppEventNotifier; only the type differs.
 */
namespace MeldaRix.Client.Services
{
    public interface IMobileAppEventNotifier : IAppEventNotifier
    {
    }
}
