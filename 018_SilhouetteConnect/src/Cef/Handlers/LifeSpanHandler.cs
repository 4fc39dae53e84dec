/*
 * Keeps every popup inside the existing browser control. No new window is created, and closing is
 * left to the default behaviour.
 */
using CefSharp;

namespace Silhouette.Connect.Cef.Handlers
{
    internal class LifeSpanHandler : ILifeSpanHandler
    {
        public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
        {
        }

        public bool DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            // False lets the browser close in the normal way.
            return false;
        }

        public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {
        }

        /// <summary>
        /// The popup's target URL is loaded into the current control. Setting newBrowser to null
        /// and returning true cancels the popup window itself.
        /// </summary>
        public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            browserControl.Load(targetUrl);
            newBrowser = null;
            return true;
        }
    }
}
