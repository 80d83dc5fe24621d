namespace EvneNo.Scheduling
{
    /// <summary>
    /// Days of month beyond the calendar days 1 to 31.
    /// </summary>
    public enum SpecialDay
    {
        LastDay = 32
    }
}
