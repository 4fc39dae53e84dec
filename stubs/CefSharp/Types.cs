// Stand-in for CefSharp's value types and enums (package not served): the members the program's handlers use.
namespace CefSharp
{
    public enum CefMenuCommand
    {
        NotFound = -1,
    }

    [System.Flags]
    public enum CefEventFlags
    {
        None = 0,
    }

    public enum WindowOpenDisposition
    {
        Unknown,
        CurrentTab,
        SingletonTab,
        NewForegroundTab,
        NewBackgroundTab,
        NewPopup,
        NewWindow,
    }

    public class DownloadItem
    {
        public string SuggestedFileName { get; set; }
    }

    /// <summary>The frame and browser the stand-in control hands to handlers: its main frame at its current address.</summary>
    internal sealed class Browser : IBrowser, IFrame
    {
        private readonly IWebBrowser owner;

        public Browser(IWebBrowser owner)
        {
            this.owner = owner;
        }

        public IFrame MainFrame => this;
        public string Url => owner.Address;
    }

    internal sealed class Request : IRequest
    {
        public string Url { get; set; }
    }
}
