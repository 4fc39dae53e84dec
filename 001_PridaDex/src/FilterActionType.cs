namespace PridaDex
{
    /// <summary>
    /// Action an exception filter applies after the report; the zero value does nothing.
    /// </summary>
    public enum FilterActionType
    {
        fatNone,
        fatTerminate,
        fatRestart,
    }
}
