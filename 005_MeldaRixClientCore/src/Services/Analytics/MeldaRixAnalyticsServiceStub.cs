using System;
using MeldaRix.Api.Client.Events;

namespace MeldaRix.Client.Core.Services.Analytics
{
    /// <summary>
    ///     Default implementation of no provider support
    /// </summary>
    public class MeldaRixAnalyticsServiceStub : MeldaRixAnalyticsService
    {
        /// <summary>
        ///     Sets analytics dimended for string values.
        /// </summary>
        /// <param name="dimension">Int Dimension</param>
        /// <param name="value">Value to be set.</param>
        public override void SetCustomDimension(CustomDimension dimension, string value) {
        }

        /// <summary>
        ///     Upon calling this methid cached analytics on the client will be sent.
        /// </summary>
        public override void Dispatch()
        {
        }

        /// <summary>
        ///     Sends timing event to the analytics service
        /// </summary>
        /// <param name="timing">Timing enumeration value</param>
        /// <param name="time">Timing value</param>
        public override void SendTiming(EventTiming timing, TimeSpan time)
        {
        }

        /// <summary>
        ///     Sends event information.
        /// </summary>
        /// <param name="action">Action as given from the client</param>
        public override void SendEvent(EventAction action) {
        }

        /// <summary>
        /// Like every override here, it does nothing, so analytics calls are accepted and dropped
        /// when no provider is configured.
        /// </summary>
        public override void SendView(AnalyticsPage screenName)
        {
        }

        /// <summary>
        ///     Sends exception information to the service.
        /// </summary>
        /// <param name="ex">The exception to send</param>
        /// <param name="isFatal">Flag indiciating whether the exception is fatal or not</param>
        public override void SendException(Exception ex, bool isFatal)
        {
        }

        /// <summary>
        ///     Flag to indicate new session should be set on the service
        /// </summary>
        /// <param name="value">Flag indicating whether a session should be created</param>
        public override void SetStartSession(bool value) {
        }

        /// <summary>
        ///     Abstract for method called regardless to initialize the analytics provider.
        /// </summary>
        public override void InitializeService(AnalyticsClientSettings settings)
        {
        }
    }
}
