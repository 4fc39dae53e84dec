// Stand-in for CefSharp.WinForms.ChromiumWebBrowser (package not served): a plain WinForms control that keeps the
// address it is given. Each navigation goes to the request handler first; one it does not cancel becomes the
// address. The life-span handler hears of the browser's creation. It renders nothing.
using System;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private readonly Browser browser;

        public ChromiumWebBrowser(string address)
        {
            browser = new Browser(this);
            InitialAddress = address;
        }

        public string Address { get; private set; }

        private bool IsBrowserInitialized { get; set; }

        public IRequestHandler RequestHandler { get; set; }

        public ILifeSpanHandler LifeSpanHandler { get; set; }

        public IContextMenuHandler MenuHandler { get; set; }

        public IDownloadHandler DownloadHandler { get; set; }

        private string InitialAddress { get; }

        public void Load(string url)
        {
            Navigate(url, true);
        }

        /// <summary>
        /// Shows the given page as if loaded from the given address; the page itself is kept, not rendered.
        /// </summary>
        public void LoadHtml(string html, string url)
        {
            Html = html;
            Navigate(url, false);
        }

        private string Html { get; set; }

        public void Reload()
        {
            if (Address != null)
            {
                Navigate(Address, false);
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (!IsBrowserInitialized)
            {
                IsBrowserInitialized = true;
                LifeSpanHandler?.OnAfterCreated(this, browser);
                if (!string.IsNullOrEmpty(InitialAddress))
                {
                    Navigate(InitialAddress, false);
                }
            }
        }

        private void Navigate(string url, bool userGesture)
        {
            var request = new Request { Url = url };
            if (RequestHandler != null && RequestHandler.OnBeforeBrowse(this, browser, browser, request, userGesture, false))
            {
                return;
            }

            Address = request.Url;
        }
    }
}
