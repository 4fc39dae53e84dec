namespace PridaDex
{
    /// <summary>
    /// What the terminate button (or an automatic action) does to the application.
    /// </summary>
    public enum TerminateBtnOperation
    {
        tbNone,
        tbTerminate,
        tbRestart,
    }
}
