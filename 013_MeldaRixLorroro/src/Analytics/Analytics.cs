/*
 * Turns app enums and exceptions into analytics hits and hands them to subscribers through a
 * static event instead of sending them itself. Event hits take their category and action strings
 * from the enum member names. Exception hits carry the calling method, assembly, source file and
 * line as numbered custom dimensions. ReportAnalyticsEvent and ReportViewHit both pass through
 * ReportAnalyticsHit, which raises AnalyticsEventReported.
 */
using Newtonsoft.Json;
using JalvaRa.Analytics;
using System;
using System.Collections.Generic;

namespace MeldaRix.Lorroro.Analytics
{
    public static class Analytics
    {
        public const string AppID = "UA-00000000-0";

        /// <summary>
        /// Custom dimension indices: the OS and user-type ones are set on the client, and the
        /// exception ones are set on each ExceptionHit.
        /// </summary>
        public const int OsCustomDimension = 1;
        public const int ExceptionMethodDimension = 3;
        public const int ExceptionAssemblyDimension = 4;
        public const int ExceptionSourceFileDimension = 5;
        public const int ExceptionLineNumDimension = 6;
        public const int UserTypeDimension = 7;

        public static EventHit GetEventhit(EventCategory category, EventAction action, string label = null, uint? value = null)
        {
            var e = new EventHit(category.ToString(), action.ToString()) { Label = label };
            // Widens uint? to long?, so null stays null and, for example, 5u becomes 5L.
            e.Value = value == null ? (long?)null : value.GetValueOrDefault();
            return e;
        }

        public static ExceptionHit GetExceptionHit(this Exception ex, bool isCrash = false,
            string memberName = null, string assemblyName = null, string sourceFile = null, int sourceLine = default(int))
        {
            // A null exception is described as "Unknown". The default sourceLine of 0 is still
            // sent as the string "0".
            var e = new ExceptionHit(ex == null ? "Unknown" : ex.GetType().ToString(), isCrash);
            e.SetCustomDimension(ExceptionMethodDimension, memberName);
            e.SetCustomDimension(ExceptionAssemblyDimension, assemblyName);
            e.SetCustomDimension(ExceptionSourceFileDimension, sourceFile);
            e.SetCustomDimension(ExceptionLineNumDimension, sourceLine.ToString());
            return e;
        }

        public static event EventHandler<AnalyticsHitArgs> AnalyticsEventReported;

        public static void ReportAnalyticsHit(HitBase hit, OptionalHitParameters includeOptional = OptionalHitParameters.None)
        {
            // With no subscriber the hit is silently dropped.
            if (AnalyticsEventReported != null)
                AnalyticsEventReported(null, new AnalyticsHitArgs(hit) { OptionalParams = includeOptional });
        }

        public static void ReportAnalyticsEvent(EventCategory category, EventAction action, string label = null, uint? value = null)
        {
            ReportAnalyticsHit(GetEventhit(category, action, label, value));
        }

        public static void ReportViewHit(Screen viewname)
        {
            // Screen hits are the only ones here sent with SessionControl as their optional
            // parameters.
            ReportAnalyticsHit(new ScreenHit(viewname.ToString()), OptionalHitParameters.SessionControl);
        }
    }

}
