/*
 * Carries a hit and the optional parameters chosen for it from ReportAnalyticsHit to
 * AnalyticsEventReported subscribers.
 */
using JalvaRa.Analytics;
using System;

namespace MeldaRix.Lorroro.Analytics
{
    public class AnalyticsHitArgs : EventArgs
    {
        public AnalyticsHitArgs(HitBase hit)
        {
            Hit = hit;
        }
        public HitBase Hit { get; set; }
        public OptionalHitParameters OptionalParams { get; set; }
    }
}
