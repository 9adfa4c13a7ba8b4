/*
 * Defines weekday bit flags and the setters that write start time, weekday mask and repetition
 * onto COM trigger objects; TaskObjectExtensions creates the triggers and then calls these
 * setters.
 */
using System;
using System.Diagnostics;
using System.Linq;
using TaskScheduler;

namespace MeldaRix
{
    [Flags]
    public enum SchedulerDayOfWeek : short
    {
        /// <summary>
        /// The bit values match the Task Scheduler DaysOfWeek mask, with Sunday as bit 0 through
        /// Saturday as bit 6, so an OR of them can be assigned directly.
        /// </summary>
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64
    }

    public static class TaskSchedulerHelpers
    {
        public static void ShowTaskSchedulerUI()
        {
            // Shell execute lets the control command be resolved and launched with the schedtasks
            // argument; the call does not wait for the window to close.
            Process.Start(new ProcessStartInfo("control", "schedtasks") {UseShellExecute = true});
        }

        public static void SetWeeklyTrigger(this IWeeklyTrigger trig, DateTime start,
            params SchedulerDayOfWeek[] schedulerDays)
        {
            trig.StartBoundary = start.ToTaskSchedulerDateTimeString();
            // Monday and Wednesday give 2|8=10; an empty list gives 0, and a repeated day changes
            // nothing.
            var days = schedulerDays.Aggregate((short) 0, (current, f) => (short) (current | (short) f));
            trig.DaysOfWeek = days;
            trig.Enabled = true;
        }

        public static void SetDailyTrigger(this IDailyTrigger trig, DateTime start)
        {
            trig.StartBoundary = start.ToTaskSchedulerDateTimeString();
            trig.Enabled = true;
        }

        public static void SetOneTimeTrigger(this ITimeTrigger trig, DateTime start)
        {
            trig.StartBoundary = start.ToTaskSchedulerDateTimeString();
            trig.Enabled = true;
        }

        public static void SetContinuousTrigger(this IDailyTrigger trig, DateTime start)
        {
            trig.StartBoundary = start.ToTaskSchedulerDateTimeString();
            // An ISO 8601 duration of one hour, so the daily trigger repeats hourly after its
            // start.
            trig.Repetition.Interval = "PT1H";

            trig.Enabled = true;
        }
    }
}
