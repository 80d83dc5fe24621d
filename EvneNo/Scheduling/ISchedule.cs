/*
 * Tells whether a schedule is active now and when it next runs.
 */
using System;

namespace EvneNo.Scheduling
{
    public interface ISchedule
    {
        bool IsActive(DateTime now, DateTime startRun);

        DateTime? GetNextRun(DateTime firstDay, DateTime startRun);
    }
}
