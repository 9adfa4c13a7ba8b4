/*
 * Holds a task's trigger kind, start time and weekdays in a serializable form.
 */
using System;

namespace MeldaRix
{
    public enum TriggerMode
    {
        Weekly,
        Daily,
        Once,
        Continuous,
        Manual
    }

    [Serializable]
    public class TriggerDefinition
    {
        public TriggerMode? Mode { get; set; }
        public DateTime? Start { get; set; }
        public SchedulerDayOfWeek[] ScheduleDays { get; set; }

        public bool IsValid
        {
            // ScheduleDays is not checked, so a Weekly definition with no days still counts as
            // valid.
            get { return Mode.HasValue && Start.HasValue; }
        }
    }
}
