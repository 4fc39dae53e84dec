/*
 * Decides for each page navigation in the embedded browser whether Chromium loads it. The About
 * URL is cancelled and the shell shows AboutView instead. Pages under the application's own web
 * URL load normally. Any other http or https address is cancelled and passed to
 * IProcessProxy.Start, and the log entry calls this the system browser.
 */
using System;
using CefSharp;
using CefSharp.Handler;
using Silhouette.Connect.Services;
using Silhouette.Connect.UI.Views;
using Silhouette.Shared.Diagnostics;

namespace Silhouette.Connect.Cef.Handlers
{
    public class BrowserRequestHandler:RequestHandler
    {
        private readonly IProcessProxy processProxy;
        private IAboutAndHelpService aboutAndHelpService;

        public BrowserRequestHandler(IProcessProxy processProxy, IAboutAndHelpService aboutAndHelpService)
        {
            this.processProxy = processProxy ?? throw new ArgumentNullException(nameof(processProxy));
            this.aboutAndHelpService = aboutAndHelpService;
        }

        /// <summary>
        /// Returning true cancels the navigation. Calling the base method leaves the decision to
        /// CefSharp's default handling.
        /// </summary>
        protected override bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        {
            // Checked before the application's own URL, so the About URL wins even if it also
            // matches a later prefix. All prefix checks ignore case.
            if (request.Url.StartsWith(M2ConnectionConstants.AboutUrl, StringComparison.OrdinalIgnoreCase))
            {
                // Invoke runs the view change on the page's UI thread. The navigation callback
                // itself does not run there.
                WebBrowserPage.HtmlPage.Invoke(new Action(() => { WebBrowserPage.HtmlPage.Shell.MoveToView(new AboutView(aboutAndHelpService,this)); }));
                return true;
            }
            if (request.Url.StartsWith(M2ConnectionConstants.SilhouetteWebUrl, StringComparison.OrdinalIgnoreCase))
            {
                return base.OnBeforeBrowse(chromiumWebBrowser, browser, frame, request, userGesture, isRedirect);
            }
            if (request.Url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || request.Url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                Log.InfoFormat("Redirecting URL to system browser. '{0}'",request.Url);
                processProxy.Start(request.Url);
                return true;
            }
            // Any other scheme, such as file or data, falls through to default handling.
            return base.OnBeforeBrowse(chromiumWebBrowser, browser, frame, request, userGesture, isRedirect);
        }
    }
}
