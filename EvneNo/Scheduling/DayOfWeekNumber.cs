/*
 * Picks a weekday's occurrence within a month, from first to last.
 */
namespace EvneNo.Scheduling
{
    public enum DayOfWeekNumber
    {
        First,
        Second,
        Third,
        Fourth,
        Last
    }
}
