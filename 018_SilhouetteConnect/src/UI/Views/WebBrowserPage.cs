using System.Windows.Forms;
using CefSharp.WinForms;
using Silhouette.Connect.Cef;
using Silhouette.Connect.Cef.Handlers;
using Silhouette.Connect.Services;
using Silhouette.Shared.Diagnostics;

namespace Silhouette.Connect.UI.Views
{
    /// <summary>
    /// The main page after login: the web application served by this program, shown in the embedded browser. It
    /// opens through authentication/login, which gives the browser the cookie the API's authentication accepts
    /// and sends it on to the web application. The page last created is kept in <see cref="HtmlPage"/>, so
    /// handlers running off the UI thread can reach it.
    /// </summary>
    public class WebBrowserPage : ShellView
    {
        private readonly ChromiumWebBrowser browser;

        public WebBrowserPage(IAboutAndHelpService aboutAndHelpService)
        {
            CefInitialiser.InitialiseCefIfRequired();

            browser = new ChromiumWebBrowser(M2ConnectionConstants.SilhouetteWebUrl + "/authentication/login")
            {
                Dock = DockStyle.Fill,
                RequestHandler = new BrowserRequestHandler(new ProcessProxy(), aboutAndHelpService),
                LifeSpanHandler = new LifeSpanHandler(),
                MenuHandler = new ContextMenuHandler(),
                DownloadHandler = new DownloadHandler(),
            };
            Controls.Add(browser);

            HtmlPage = this;
        }

        /// <summary>
        /// The page last created.
        /// </summary>
        public static WebBrowserPage HtmlPage { get; private set; }

        public override bool RequiresExitConfirmation => false;

        /// <summary>
        /// Loads the current address again.
        /// </summary>
        public void Relaod()
        {
            browser.Reload();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && ReferenceEquals(HtmlPage, this))
            {
                HtmlPage = null;
            }

            base.Dispose(disposing);
        }
    }
}
