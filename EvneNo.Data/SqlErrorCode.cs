namespace EvneNo.Data
{
    /// <summary>
    /// SQL Server error numbers that SqlHelper.IsSafeError treats as expected (connection loss,
    /// timeouts, deadlocks) rather than as faults of the code.
    /// </summary>
    public enum SqlErrorCode
    {
        Timeout = -2,
        Deadlock = 1205,
        CannotOpenDatabase = 4060,
        LoginFailed = 18456
    }
}
