/*
 * Bundles app-wide services: the API client, marked NotNull, plus connection, logging, reporting,
 * UI dispatch, clipboard and download services, and a settable current user and config.
 */
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Logging;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.Services.Connection;

namespace MeldaRix.Client.Core.Services
{
    public interface ICoreAppService
    {
        [NotNull]
        IMeldaRixClient MeldaRixClient { get; }

        IConnectionService ConnectionService { get; }

        ILogger LoggingService { get; }

        IReportingService ReportingService { get; }

        IUIDispatcherService DispatcherService { get; }

        IClipboardService ClipboardService { get; }

        IDownloadService DownloadService { get; }

        User CurrentUser { get; set; }

        AppConfig Config { get; set; }
    }
}
