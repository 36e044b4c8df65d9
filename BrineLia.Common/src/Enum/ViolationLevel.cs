namespace BrineLia.Common.Enum
{
    /// <summary>
    /// Ordered by severity from Unspecified (0) up to Alarm.
    /// </summary>
    public enum ViolationLevel
    {
        Unspecified,
        Message,
        Warning,
        Error,
        Alarm
    }
}
