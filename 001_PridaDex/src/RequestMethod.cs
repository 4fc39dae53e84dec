namespace PridaDex
{
    /// <summary>
    /// HTTP request methods used by the bug-tracker connections.
    /// </summary>
    public enum RequestMethod
    {
        Get,
        Post,
        BinaryPost,
    }
}
