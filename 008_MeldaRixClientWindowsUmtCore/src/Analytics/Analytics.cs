/*
 * Builds analytics hits for events, exceptions and screen views and passes them to subscribers of
 * the static AnalyticsEventReported event, which is the only way a hit leaves this class. The Get
 * helpers create hits. The Report methods wrap a hit in AnalyticsHitArgs with any optional
 * parameters and raise the event. With no subscriber, a reported hit is dropped.
 */
using System;
using JalvaRa.Analytics;

namespace MeldaRix.Client.Windows.Umt.Core.Analytics
{
    /// <summary>
    /// Event payload: the hit plus the optional parameters the subscriber is asked to attach when
    /// sending it.
    /// </summary>
    public class AnalyticsHitArgs : EventArgs
    {
        public AnalyticsHitArgs(HitBase hit)
        {
            Hit = hit;
        }

        public HitBase Hit { get; set; }

        public OptionalHitParameters OptionalParams { get; set; }
    }

    public static class Analytics
    {
        #region Custom Dimensions

        public const string AppID = "UA-00000000-0";
        /// <summary>
        /// Custom dimension slot numbers. GetExceptionHit fills the four exception slots on every
        /// exception hit.
        /// </summary>
        public const int OsCustomDimension = 1;
        public const int ExceptionMethodDimension = 3;
        public const int ExceptionAssemblyDimension = 4;
        public const int ExceptionSourceFileDimension = 5;
        public const int ExceptionLineNumDimension = 6;
        public const int UserTypeDimension = 7;

        #endregion

        #region Helper GetXXX

        /// <summary>
        /// Category and action are sent as their enum member names. The value widens from uint to
        /// long, e.g. 42u becomes 42 and null stays null.
        /// </summary>
        public static EventHit GetEventhit(EventCategory category, EventAction action, string label = null,
            uint? value = null)
        {
            var hit = new EventHit(category.ToString(), action.ToString())
            {
                Label = label,
                Value = value.HasValue ? (long?) value.Value : null
            };

            return hit;
        }

        /// <summary>
        /// A null exception is reported as type "Unknown" instead of throwing. The line number is
        /// always set as text, so the default 0 is sent as "0".
        /// </summary>
        public static ExceptionHit GetExceptionHit(this Exception ex, bool isCrash = false, string memberName = null,
            string assemblyName = null, string sourceFile = null, int sourceLine = 0)
        {
            var hit = new ExceptionHit(ex == null ? "Unknown" : ex.GetType().ToString(), isCrash);
            hit.SetCustomDimension(ExceptionMethodDimension, memberName);
            hit.SetCustomDimension(ExceptionAssemblyDimension, assemblyName);
            hit.SetCustomDimension(ExceptionSourceFileDimension, sourceFile);
            hit.SetCustomDimension(ExceptionLineNumDimension, sourceLine.ToString());
            return hit;
        }

        #endregion

        public static event EventHandler<AnalyticsHitArgs> AnalyticsEventReported;

        /// <summary>
        /// The sender is null because the event is static. The default flags value has no flags
        /// set, so no optional data is requested.
        /// </summary>
        public static void ReportAnalyticsHit(HitBase hit,
            OptionalHitParameters includeOptional = default(OptionalHitParameters))
        {
            if (AnalyticsEventReported != null)
            {
                AnalyticsEventReported(null, new AnalyticsHitArgs(hit)
                {
                    OptionalParams = includeOptional
                });
            }
        }

        public static void ReportAnalyticsEvent(EventCategory category, EventAction action, string label = null,
            uint? value = null)
        {
            ReportAnalyticsHit(GetEventhit(category, action, label, value));
        }

        /// <summary>
        /// Screen hits ask the subscriber to include screen resolution and device id.
        /// </summary>
        public static void ReportViewHit(Screen viewname)
        {
            ReportAnalyticsHit(new ScreenHit(viewname.ToString()),
                OptionalHitParameters.ScreenResolution | OptionalHitParameters.DeviceId);
        }
    }
}
