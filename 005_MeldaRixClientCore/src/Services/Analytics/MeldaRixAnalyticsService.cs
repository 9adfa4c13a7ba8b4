using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MeldaRix.Api.Client.Events;
using MeldaRix.Api.Client.Models;

namespace MeldaRix.Client.Core.Services.Analytics
{
    /// <summary>
    /// Base for analytics providers; keeps start times of running timings and builds session
    /// dimensions on top of the abstract send methods.
    /// </summary>
    public abstract class MeldaRixAnalyticsService : IAnalyticsService
    {
        /// <summary>
        ///     Should be set to <see langword="true" /> if <see cref="SendView" />, <see cref="SendEvent" />
        ///     and <see cref="SendTiming" /> methods should record activity time on foreground thread.
        /// </summary>
        public static bool UseDefaultTimings = true;
        /// <summary>
        /// Start time per timing key; every access is under a lock on this dictionary, so timings
        /// can start and stop on different threads.
        /// </summary>
        private readonly Dictionary<EventTiming, DateTime> timings;

        protected MeldaRixAnalyticsService() {
            timings = new Dictionary<EventTiming, DateTime>();
        }

        /// <summary>
        ///     Sets analytics dimended for string values.
        /// </summary>
        /// <param name="dimension">Int Dimension</param>
        /// <param name="value">Value to be set.</param>
        public abstract void SetCustomDimension(CustomDimension dimension, string value);

        /// <summary>
        ///     Upon calling this methid cached analytics on the client will be sent.
        /// </summary>
        public abstract void Dispatch();

        /// <summary>
        ///     Sends timing event to the analytics service
        /// </summary>
        /// <param name="timing">Timing enumeration value</param>
        /// <param name="time">Timing value</param>
        public abstract void SendTiming(EventTiming timing, TimeSpan time);

        /// <summary>
        ///     Sends event information.
        /// </summary>
        /// <param name="action">Action as given from the client</param>
        public abstract void SendEvent(EventAction action);

        /// <summary>
        ///     Sends screen display infromation to the anaylytics service provider.
        /// </summary>
        /// <param name="screenName">The name of the screen to send to service</param>
        public abstract void SendView(AnalyticsPage screenName);

        /// <summary>
        ///     Sends exception information to the service.
        /// </summary>
        /// <param name="ex">The exception to send</param>
        /// <param name="isFatal">Flag indiciating whether the exception is fatal or not</param>
        public abstract void SendException(Exception ex, bool isFatal);

        /// <summary>
        ///     Flag to indicate new session should be set on the service
        /// </summary>
        /// <param name="value">Flag indicating whether a session should be created</param>
        public abstract void SetStartSession(bool value);

        /// <summary>
        ///     Abstract for method called regardless to initialize the analytics provider.
        /// </summary>
        public abstract void InitializeService(AnalyticsClientSettings settings);

        /// <summary>
        ///     Helper method for extesions and paths to return an extension in lowercasefrom the filename
        /// </summary>
        /// <param name="filename">Filename with extension</param>
        /// <returns>The extension of the filename in lowercase, or "" if not found/extension</returns>
        public static string GetLowercasePathExtension(string filename)
        {
            var extension = Path.GetExtension(filename);

            // Path.GetExtension includes the leading dot, which Substring(1) drops; for example
            // "Report.PDF" gives "pdf", and a name with no extension gives "".
            return string.IsNullOrEmpty(extension) ? "" : extension.Substring(1).ToLower();
        }

        /// <summary>
        /// Publishes a new session for analytics based off of input summary.
        /// Includes common dimensions that can be used for an analytics section.
        /// </summary>
        /// <param name="appCP">Parent controlplane for the user account URL</param>
        /// <param name="apiCP">Controlplane for the API calls that will be made</param>
        /// <param name="subdomain">Subdomain of the account</param>
        /// <param name="account">The account that has been authenticated</param>
        /// <param name="connectionMode">The connections and mode the client is currently in</param>
        public void NewSession(string appCP, string apiCP, string subdomain, Account account, ConnectionMode connectionMode) 
        {            
            // Dimensions are set before SetStartSession so the new session carries them.
            SetCustomDimension(CustomDimension.AppCP, appCP);
            SetCustomDimension(CustomDimension.ApiCP, apiCP);
            SetCustomDimension(CustomDimension.Subdomain, subdomain);
            SetCustomDimension(CustomDimension.PlanTrack, account.PlanTrack);
            // The plan type dimension is left unset when the account does not say whether it is a
            // trial.
            if (account.IsFreeTrial != null)
                SetCustomDimension(CustomDimension.PlanType, account.IsFreeTrial.GetValueOrDefault() ? Strings.PLANTYPE_TRIAL : Strings.PLANTYPE_PAID);

            // Uses the enum's Name attributes, so combined connection flags are reported as names
            // joined with "+".
            SetCustomDimension(CustomDimension.Connection, NameAttribute.ReadName(connectionMode, connectionMode.ToString()));

            // Kicks off the new session method
            SetStartSession(true);
        }

        /// <summary>
        ///     Starts timing the specified event.
        /// </summary>
        /// <param name="key">The value of the event key timing.</param>
        public void StartTiming(EventTiming key) {
            // Starting a key that is already running restarts it from now.
            lock (timings)
                timings[key] = DateTime.Now;
        }

        /// <summary>
        ///     Stops timing the specified event.
        /// </summary>
        /// <param name="key">The value of the event key timing.
        private TimeSpan? StopTiming(EventTiming key) {
            // Returns the time since StartTiming and removes the entry, so a second stop for the
            // same key returns null until it is started again.
            lock (timings) {
                var time = DateTime.MinValue;
                var dKey = key;
                if (!timings.TryGetValue(key, out time)) {
                    // With no exact key, falls back to any started key that IsEquivalentTo reports
                    // as matching.
                    dKey = timings.Keys.FirstOrDefault(x => x.IsEquivalentTo(key));
                    if (dKey == null)
                        return null;

                    time = timings[dKey];
                }

                timings.Remove(dKey);
                return (DateTime.Now - time);
            }
        }

        /// <summary>
        ///     Stops timing the specified event and sends it to analytics.
        /// </summary>
        /// <param name="key">The value of the event key timing.
        public TimeSpan? StopAndSendTiming(EventTiming key) {
            // Nothing is sent when the timing was never started.
            var result = StopTiming(key);
            if (result != null)
                SendTiming(key, result.Value);
            return result;
        }
    }
}
