namespace BrineLia.Common.Enum
{
    /// <summary>
    /// Ordered by severity from Unspecified (0) up to Error.
    /// </summary>
    public enum ViolationLevel
    {
        Unspecified,
        Message,
        Warning,
        Error
    }
}
