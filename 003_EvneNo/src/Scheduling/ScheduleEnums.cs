namespace EvneNo.Scheduling
{
    public enum ScheduleType
    {
        None = 0,
        Daily,
        Weekly,
        Monthly
    }

    public enum Month
    {
        January = 1,
        February,
        March,
        April,
        May,
        June,
        July,
        August,
        September,
        October,
        November,
        December
    }

    public enum DayOfWeekNumber
    {
        First,
        Second,
        Third,
        Fourth,
        Last
    }

    /// <summary>
    /// Days of month beyond the calendar days 1 to 31.
    /// </summary>
    public enum SpecialDay
    {
        LastDay = 32
    }
}
