namespace MeldaRix.Client.Sync.Services
{
    using System.Threading.Tasks;

    using MeldaRix.Api.Client.Models;
    using MeldaRix.Api.Client.Requests;
    using MeldaRix.Client.Core;

    /// <summary>
    /// Caches provider capabilities by host and provider.
    /// </summary>
    public interface ICapabilityCacheService
    {
        /// <summary>
        /// Gets capabilities for a given provider
        /// if they're cached.
        /// </summary>
        /// <param name="host"> The host related to the request. </param>
        /// <param name="provider"> The provider of the Capability service. </param>
        /// <returns> OdataFeed of capabilities. </returns>

        Task<ODataFeed<Capability>> GetCachedCapabilitiesAsync(string host, string provider);

        /// <summary>
        /// Saves capabilities to cache.
        /// </summary>
        /// <param name="query"> The query the capabilities were requested with. </param>
        /// <param name="capabilities"> The capabilities related to the provider. </param>
        Task SaveCapabilitiesAsync(QueryBase query, ODataFeed<Capability> capabilities);

        /// <summary>
        /// Same as the query overload, with host and provider passed directly.
        /// </summary>
        Task SaveCapabilitiesAsync(string host, string provider, ODataFeed<Capability> capabilities);
    }
}
