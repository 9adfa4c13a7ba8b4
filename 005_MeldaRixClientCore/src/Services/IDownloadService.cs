/*
 * Downloads a file, passing transfer events to a weakly held handler, so the service's reference
 * alone does not keep that handler alive, with metadata and cancellation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Events;
using MeldaRix.Api.Client.Models;
using MeldaRix.Api.Client.Transfers;

namespace MeldaRix.Client.Core.Services
{
    public interface IDownloadService
    {
        Task<File> DownloadAsync(File file,
                                 WeakReference<EventHandler<TransferEventArgs>> transferHandler,
                                 Dictionary<string, object> transferMetadata, CancellationToken cancellationToken = default(CancellationToken));
    }
}
