/*
 * Links an application's lifecycle events to analytics reporting and connection checks, and holds
 * the shared app service, config and OAuth service. The constructor checks its arguments, hands
 * the config to the app service, creates an OAuth service from the client and config credentials
 * when none is set, and subscribes to the notifier's five lifecycle events. Each handler sends an
 * event through the reporting service, and all of them except launch dispatch it at once.
 * UnregisterEvents removes the same five handlers and is the only way to detach this instance from
 * the notifier. Derived classes can override CleanUpTemporaryFilesAsync, which launch starts
 * without awaiting.
 */
using System;
using System.Threading.Tasks;
using NullGuardEx;
using MeldaRix.Api.Client;
using MeldaRix.Api.Client.Security.Authentication.OAuth2;
using MeldaRix.Client.Core;
using MeldaRix.Client.Core.Diagnostics;
using MeldaRix.Client.Core.Extensions;
using MeldaRix.Client.Core.Services;
using MeldaRix.Client.Core.Services.Analytics;

namespace MeldaRix.Client.Services
{
    public class ClientApp
    {
        public ClientApp([CheckNull] ICoreAppService appService, [CheckNull] IAppEventNotifier notifier, [CheckNull] AppConfig config)
        {
            if (appService == null) throw new ArgumentNullException("appService", "[NullGuardEx] appService is null.");
            if (notifier == null) throw new ArgumentNullException("notifier", "[NullGuardEx] notifier is null.");
            if (config == null) throw new ArgumentNullException("config", "[NullGuardEx] config is null.");

            Config = config;

            this.appService = appService;
            // The app service receives the same config instance, so both objects read the same
            // settings.
            this.appService.Config = config;

            if (OAuthService == null)
            {
                // Client id and secret come from the config, and the OAuth client is the app
                // service's client.
                OAuthService = new OAuthService(appService.MeldaRixClient, config.OAuthClientId, config.OAuthClientSecret);
            }

            Notifier = notifier;
            Notifier.ApplicationLaunching += Notifier_ApplicationLaunching;
            Notifier.ApplicationActivated += Notifier_ApplicationActivated;
            Notifier.ApplicationDeactivated += Notifier_ApplicationDeactivated;
            Notifier.ApplicationClosing += Notifier_ApplicationClosing;
            Notifier.ApplicationUnhandledException += Notifier_ApplicationUnhandledException;
        }

        /// <summary>
        /// Undoes every subscription made in the constructor, so the notifier no longer raises
        /// events into this instance.
        /// </summary>
        public void UnregisterEvents()
        {
            Notifier.ApplicationLaunching -= Notifier_ApplicationLaunching;
            Notifier.ApplicationActivated -= Notifier_ApplicationActivated;
            Notifier.ApplicationDeactivated -= Notifier_ApplicationDeactivated;
            Notifier.ApplicationClosing -= Notifier_ApplicationClosing;
            Notifier.ApplicationUnhandledException -= Notifier_ApplicationUnhandledException;
        }

        [Interceptor]
        private void Notifier_ApplicationLaunching(object sender, EventArgs e)
        {
            // Started without awaiting, so the launch event below is sent without waiting for the
            // cleanup to finish.
            CleanUpTemporaryFilesAsync().Forget();

            AppService.ReportingService.SendEvent(EventAction.GetLaunchEvent(true));
            // Starts the launch timing; this class does not end it.
            AppService.ReportingService.StartTiming(EventTiming.GetLaunchTiming());
        }

        [Interceptor]
        private void Notifier_ApplicationActivated(object sender, EventArgs e)
        {
            // Once set, this flag stays true; nothing in this class resets it.
            AppReactivated = true;

            AppService.ConnectionService.EvaluateConnectionState();

            AppService.ReportingService.SendEvent(EventAction.GetEnterForeground());
            AppService.ReportingService.Dispatch();
        }

        [Interceptor]
        private void Notifier_ApplicationDeactivated(object sender, EventArgs e)
        {
            // Stored in UTC; it stays null until the first deactivation.
            AppLastActive = DateTimeOffset.UtcNow;
            AppService.ReportingService.SendEvent(EventAction.GetEnterBackground());
            AppService.ReportingService.Dispatch();
        }

        [Interceptor]
        private void Notifier_ApplicationClosing(object sender, EventArgs e)
        {
            AppService.ReportingService.SendEvent(EventAction.GetExitEvent());
            AppService.ReportingService.Dispatch();
        }

        [Interceptor]
        private void Notifier_ApplicationUnhandledException(object sender, ExceptionEventArgs args)
        {
            // With a debugger attached the handler breaks and returns, so the exception is not
            // reported.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Diagnostics.Debugger.Break();
                return;
            }
            // Reported through the same path as handled exceptions; the second argument is passed
            // as true and the third as null.
            AppService.ReportingService.HandledException(args.Exception, true, null);
            AppService.ReportingService.Dispatch();
        }

        [Interceptor]
        protected virtual Task CleanUpTemporaryFilesAsync()
        {
            // The base version finishes at once and does nothing; overrides supply the real
            // cleanup.
            return Task.FromResult(0);
        }

        public DateTimeOffset? AppLastActive { get; protected set; }

        [NotNull]
        public ICoreAppService AppService => appService;

        /// <summary>
        /// Shortcut to the client held by the app service; it is the same client passed to the
        /// OAuth service.
        /// </summary>
        protected IMeldaRixClient MeldaRixClient => AppService.MeldaRixClient;

        protected readonly IAppEventNotifier Notifier;

        public IOAuthService OAuthService { get; set; }

        public bool AppReactivated { get; protected set; }
        /// <summary>
        /// Set once in the constructor and never null, because of the check above.
        /// </summary>
        public AppConfig Config { get; }

        [NotNull]
        readonly ICoreAppService appService;
    }
}
