/*
 * Provides a reporting service that accepts analytics events, timings, session metadata and
 * exceptions and drops them. It also adds an extension that lets callers pass extra log data as
 * key/value pairs instead of a dictionary. The extension builds a dictionary from the pairs and
 * forwards it to the interface's HandledException, so it works with any IReportingService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NullGuard;
using MeldaRix.Api.Client.Logging;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.Services.Analytics;

namespace MeldaRix.Client.Core.Services
{
    public static class ReportingServiceExtensions
    {
        public static void HandledException(this IReportingService service, Exception exception, bool isFatal, params KeyValuePair<string, string>[] extraLogData)
        {
            // ToDictionary throws ArgumentException on a repeated key, so ("file","a") followed by
            // ("file","b") fails. With no pairs, an empty dictionary is passed, not null.
            service.HandledException(exception, isFatal, extraLogData.ToDictionary(kvp => kvp.Key, kvp => kvp.Value));
        }
    }

    public class ReportingServiceStub : IReportingService
    {
        public void SetMetadataForSession(KeyValuePair<String, String> metadata) { }
        public void SetMetadataForSession(String key, String value) { }

        public void SetMetadataForSession(KeyValuePair<CustomDimension, String> metadata) { }
        public void SetMetadataForSession(CustomDimension key, String value) { }

        public void LeaveBreadcrumb(String breadcrumb) { }
        public void SetUsername(String username) { }
        public void HandledException(Exception exception, bool isFatal, [AllowNull] Dictionary<string, string> extraLogData = null) { }

        /// <summary>
        /// Returns a completed task whose result is null, so callers must check the stream before
        /// reading it.
        /// </summary>
        public Task<System.IO.Stream> GetCompressedLogsAsync() { return Task.FromResult<System.IO.Stream>(null); }

        public void Dispatch() { }

        public void NewSession(string appCP, string apiCP, string subdomain, Account account) { }
        public void SendEvent(EventAction action) { }
        public void SendView(AnalyticsPage screenName) { }
        public void StartTiming(EventTiming key) { }
        /// <summary>
        /// No timing is recorded, so this always returns null rather than an elapsed span.
        /// </summary>
        public TimeSpan? StopAndSendTiming(EventTiming key) { return null; }

        /// <summary>
        /// Completes with a null result because no logs are sent.
        /// </summary>
        public Task<string> SendLogsAsync(string shareId, string userId, bool isFatal, string description, string appVersion) { return Task.FromResult<string>(null); }
    }
}
