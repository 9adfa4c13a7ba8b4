/*
 * Converts .NET weekday values to the single-bit SchedulerDayOfWeek flags, ORs an array of short
 * flags into one mask, and formats DateTime values as the text the trigger setters in
 * TaskSchedulerHelpers store in StartBoundary.
 */
using System;
using System.Globalization;
using System.Linq;

namespace MeldaRix
{
    public static class GeneralExtensions
    {
        public static SchedulerDayOfWeek ToSchedulerDay(this DayOfWeek dow)
        {
            switch (dow)
            {
                case DayOfWeek.Sunday:
                    return SchedulerDayOfWeek.Sunday;
                case DayOfWeek.Monday:
                    return SchedulerDayOfWeek.Monday;
                case DayOfWeek.Tuesday:
                    return SchedulerDayOfWeek.Tuesday;
                case DayOfWeek.Wednesday:
                    return SchedulerDayOfWeek.Wednesday;
                case DayOfWeek.Thursday:
                    return SchedulerDayOfWeek.Thursday;
                case DayOfWeek.Friday:
                    return SchedulerDayOfWeek.Friday;
                case DayOfWeek.Saturday:
                    return SchedulerDayOfWeek.Saturday;
                // Values outside the seven defined weekdays, such as a cast integer, fall back to
                // Sunday rather than throwing.
                default:
                    return SchedulerDayOfWeek.Sunday;
            }
        }

        public static SchedulerDayOfWeek ToSchedulerDay(this DateTime dt)
        {
            return dt.DayOfWeek.ToSchedulerDay();
        }

        public static short GetMask(this short[] flags)
        {
            // The zero seed makes an empty array yield 0; for {1, 4} the fold gives 0|1=1, then
            // 1|4=5.
            return flags.Aggregate((short) 0, (current, f) => (short) (current | f));
        }

        public static string ToTaskSchedulerDateTimeString(this DateTime theDt)
        {
            // Invariant culture keeps the digits and separators fixed whatever the thread's
            // culture is, and no time-zone offset is written.
            return theDt.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
