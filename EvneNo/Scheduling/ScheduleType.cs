/*
 * Kinds of schedule recurrence; None, the zero value, means no schedule.
 */
namespace EvneNo.Scheduling
{
    public enum ScheduleType
    {
        None = 0,
        Daily,
        Weekly,
        Monthly
    }
}
