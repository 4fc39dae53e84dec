namespace PridaDex
{
    /// <summary>
    /// Result of posting a report to a bug tracker; values up to Duplicate count as sent.
    /// </summary>
    public enum SendResult
    {
        OK,
        Duplicate,
        BugClosed,
        UnknownError,
        InvalidLogin,
        InvalidSearch,
        InvalidSelection,
        InvalidInsert,
        InvalidModify,
    }
}
