/*
 * Extension methods on a task definition that each create one kind of trigger in its Triggers
 * collection, pass it to the matching setter in TaskSchedulerHelpers to fill in the start time and
 * enabled state, and return it so the caller can adjust it further.
 */
using System;
using TaskScheduler;

namespace MeldaRix
{
    public static class TaskObjectExtensions
    {
        public static IWeeklyTrigger AddTriggerWeekly(this ITaskDefinition td, DateTime start,
            params SchedulerDayOfWeek[] schedulerDays)
        {
            var trig = td.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY) as IWeeklyTrigger;
            trig.SetWeeklyTrigger(start, schedulerDays);
            return trig;
        }

        public static IDailyTrigger AddTriggerDaily(this ITaskDefinition td, DateTime start)
        {
            var trig = td.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY) as IDailyTrigger;
            trig.SetDailyTrigger(start);
            return trig;
        }

        public static ITimeTrigger AddOneTimeTrigger(this ITaskDefinition td, DateTime start)
        {
            var trig = td.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_TIME) as ITimeTrigger;
            trig.SetOneTimeTrigger(start);
            return trig;
        }

        /// <summary>
        /// A continuous trigger is a daily trigger that SetContinuousTrigger makes repeat every
        /// hour.
        /// </summary>
        public static IDailyTrigger AddContinuousTrigger(this ITaskDefinition td, DateTime start)
        {
            var trig = td.Triggers.Create(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY) as IDailyTrigger;
            trig.SetContinuousTrigger(start);
            // With the queue policy, a run that comes due while an earlier one is still going
            // waits for it instead of starting alongside it.
            td.Settings.MultipleInstances = _TASK_INSTANCES_POLICY.TASK_INSTANCES_QUEUE;
            return trig;
        }
    }
}
