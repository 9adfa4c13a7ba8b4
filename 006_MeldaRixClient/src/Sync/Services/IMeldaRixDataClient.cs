/*
 * Extends the internal API client with online and offline-login flags and an entity query
 * provider.
 */
namespace MeldaRix.Client.Sync.Services
{
    using MeldaRix.Api.Client;

    public interface IMeldaRixDataClient : IInternalMeldaRixClient
    {
        bool IsOfflineLogin {get;set;}

        bool IsOnline { get; set; }

        IEntityQueryProvider EntityQueryProvider { get; set; }
    }
}
