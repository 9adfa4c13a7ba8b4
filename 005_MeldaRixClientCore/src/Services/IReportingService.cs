/*
 * Combined reporting contract: session metadata, breadcrumbs, usernames and handled exceptions
 * alongside analytics events, views and timings, plus log collection. Metadata may be keyed by
 * string or CustomDimension, given either as a pair or as key and value.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MeldaRix.Api.Client.Models;
using MeldaRix.Client.Core.Services.Analytics;

namespace MeldaRix.Client.Core.Services
{
    using System;

    public interface IReportingService
    {
        void SetMetadataForSession(KeyValuePair<string, string> metadata);

        void SetMetadataForSession(string key, string value);

        void SetMetadataForSession(KeyValuePair<CustomDimension, string> metadata);

        void SetMetadataForSession(CustomDimension key, string value);

        void LeaveBreadcrumb(string breadcrumb);

        void SetUsername(string username);

        void HandledException(Exception exception, bool isFatal = false, Dictionary<string, string> extraLogData = null);

        Task<Stream> GetCompressedLogsAsync();

        void Dispatch();

        /// <summary>
        /// Unlike IAnalyticsService.NewSession, this takes no ConnectionMode.
        /// </summary>
        void NewSession(string appCP, string apiCP, string subdomain, Account account);

        void SendEvent(EventAction action);

        void SendView(AnalyticsPage screenName);

        void StartTiming(EventTiming key);

        /// <summary>
        /// The result is nullable, so callers should allow for no duration being returned.
        /// </summary>
        TimeSpan? StopAndSendTiming(EventTiming key);

        Task<string> SendLogsAsync(string shareId, string userId, bool isFatal, string description, string appVersion);
    }
}
