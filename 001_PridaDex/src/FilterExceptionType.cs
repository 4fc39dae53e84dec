namespace PridaDex
{
    /// <summary>
    /// Kind of exception an exception filter applies to.
    /// </summary>
    public enum FilterExceptionType
    {
        fetAll,
        fetHandled,
        fetUnhandled,
    }
}
