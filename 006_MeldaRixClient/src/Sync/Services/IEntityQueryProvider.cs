/*
 * Runs API queries and exposes the local services for capabilities, items, the transfer queue and
 * user logs.
 */
namespace MeldaRix.Client.Sync.Services
{
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    using MeldaRix.Api.Client.Models;
    using MeldaRix.Api.Client.Requests;

    public interface IEntityQueryProvider
    {
        ICapabilityCacheService CapabilityService { get; set; }

        IItemService ItemsService { get; set; }

        ITransferQueueService TransferQueueService { get; set; }

        IUserLogService UserLogService { get; set; }

        /// <summary>
        /// The three overloads cover a query with no result, a stream query that returns a Stream,
        /// and a typed query that returns T, where T must be a class. In each one the cancellation
        /// token is nullable and defaults to null.
        /// </summary>
        Task ExecuteAsync(IQuery query, CancellationToken? token = null);

        Task<Stream> ExecuteAsync(IStreamQuery query, CancellationToken? token = null);

        Task<T> ExecuteAsync<T>(IQuery<T> query, CancellationToken? token = null) where T : class;
    }
}
