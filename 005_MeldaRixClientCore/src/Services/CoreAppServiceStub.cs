/*
 * Provides a core app service whose dependencies are created on first access. Each getter returns
 * its backing field, filling it with a stub or default implementation while it is still null, so
 * later reads return the same instance. Only CurrentUser and Config can be set from outside. The
 * stubs in this file accept calls and do nothing: the clipboard stub ignores input, the download
 * stub yields null, and the message proxy drops messages.
 */
using System;
using System.Threading.Tasks;
using NullGuard;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Logging;
using MeldaRix.Client.Core.Services.Analytics;
using MeldaRix.Client.Core.Services.Connection;
using MeldaRix.Client.Core.Services.ErrorReporting;

namespace MeldaRix.Client.Core.Services
{
    public class CoreAppServiceStub : ICoreAppService
    {
        /// <summary>
        /// Each backing field stays null until its matching property is first read.
        /// </summary>
        private IMeldaRixClient meldaRixClient;
        private IConnectionService connectionService;
        private ILogger loggingService;
        private IReportingService reportingService;
        private IUIDispatcherService dispatcherService;
        private IClipboardService clipboardService;
        private IDownloadService downloadService;
        private AppConfig config;

        public MeldaRix.Api.Client.Models.User CurrentUser { get; set; }
        /// <summary>
        /// NullGuard's NotNull marks that this getter must not return null, which the lazy creation
        /// ensures.
        /// </summary>
        [NotNull]
        public IMeldaRixClient MeldaRixClient => this.meldaRixClient ?? (this.meldaRixClient = new MeldaRixClient("https://files.example/"));

        public IConnectionService ConnectionService => this.connectionService ?? (this.connectionService = new ConnectionServiceStub());

        public ILogger LoggingService => this.loggingService ?? (this.loggingService = new LoggerStub());
        public IReportingService ReportingService => this.reportingService ?? (this.reportingService = new ReportingServiceStub());
        public IUIDispatcherService DispatcherService => this.dispatcherService ?? (this.dispatcherService = new DefaultUIDispatcherService());
        public IClipboardService ClipboardService => this.clipboardService ?? (this.clipboardService = new ClipboardServiceStub());
        public IDownloadService DownloadService => this.downloadService ?? (this.downloadService = new DownloadServiceStub());
        public AppConfig Config
        {
            // When no config has been assigned, a fixed configuration with four true flags is
            // built. Setting null makes the next read rebuild it.
            get => this.config ?? (this.config = new AppConfig("clientid", "clientsecret", true, true, true, true));
            set => this.config = value;
        }
    }

    public class ClipboardServiceStub : IClipboardService
    {
        public void SetText(string text) {}
        public void SetUri(Uri uri) {}
    }

    public class DownloadServiceStub : IDownloadService
    {
        /// <summary>
        /// Completes at once with a null file, so callers must handle null. The handler, metadata
        /// and token are not used.
        /// </summary>
        public Task<MeldaRix.Api.Client.Models.File> DownloadAsync(MeldaRix.Api.Client.Models.File file, WeakReference<EventHandler<MeldaRix.Api.Client.Transfers.TransferEventArgs>> transferHandler, System.Collections.Generic.Dictionary<string, object> transferMetadata, System.Threading.CancellationToken cancellationToken = new System.Threading.CancellationToken())
        {
            return Task.FromResult((MeldaRix.Api.Client.Models.File)null);
        }
    }

    public class MessageProxyStub : IMessageProxy
    {
        /// <summary>
        /// Both overloads discard the message, so nothing reaches any recipient.
        /// </summary>
        public void Send<T>(T message) { }
        public void Send<T>(T message, object token) { }
    }
}
