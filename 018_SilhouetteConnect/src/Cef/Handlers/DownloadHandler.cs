using CefSharp;

namespace Silhouette.Connect.Cef.Handlers
{
    public class DownloadHandler : IDownloadHandler
    {
        public bool CanDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, string url, string requestMethod)
        {
            // Every download is allowed.
            return true;
        }

        public bool OnBeforeDownload(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IBeforeDownloadCallback callback)
        {
            // A disposed callback cannot be continued, so the download is not handled here.
            if (!callback.IsDisposed)
            {
                using (callback)
                {
                    //Note that if you do not call Continue or hold onto the callback and call Continue later then the file will not be downloaded (Continue with false to cancel)
                    callback.Continue(downloadItem.SuggestedFileName, showDialog: true);

                    return true;
                }
            }
            return false;
        }

        public void OnDownloadUpdated(IWebBrowser chromiumWebBrowser, IBrowser browser, DownloadItem downloadItem, IDownloadItemCallback callback)
        {
        }
    }
}
