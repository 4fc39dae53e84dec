using System;
using System.Drawing;
using System.Windows.Forms;
using CefSharp.Handler;
using CefSharp.WinForms;
using Silhouette.Connect.Cef;
using Silhouette.Connect.Cef.Handlers;
using Silhouette.Connect.Properties;
using Silhouette.Connect.Services;
using Silhouette.Connect.UI.Components;

namespace Silhouette.Connect.UI.Views
{
    /// <summary>
    /// The about and help page, built by <see cref="IAboutAndHelpService"/> and shown in the embedded browser. It is
    /// shown at a help address of the web root, since the request handler turns the about address itself into a new
    /// about view. Its links go through the given request handler; the back button returns to the previous view.
    /// </summary>
    public class AboutView : ShellView
    {
        private readonly IAboutAndHelpService aboutAndHelpService;
        private readonly ChromiumWebBrowser browser;

        public AboutView(IAboutAndHelpService aboutAndHelpService, RequestHandler requestHandler)
        {
            this.aboutAndHelpService = aboutAndHelpService ?? throw new ArgumentNullException(nameof(aboutAndHelpService));

            CefInitialiser.InitialiseCefIfRequired();

            Title = "About";
            BackColor = Color.White;

            browser = new ChromiumWebBrowser(string.Empty)
            {
                Dock = DockStyle.Fill,
                RequestHandler = requestHandler,
                LifeSpanHandler = new LifeSpanHandler(),
                MenuHandler = new ContextMenuHandler(),
                DownloadHandler = new DownloadHandler(),
            };

            var backButton = new NinePatchButton
            {
                Text = Resources.Cancel,
                Style = ButtonStyle.Grey,
                Image = Resources.icon_back_small,
                DisabledImage = Resources.icon_back_small_disabled,
                Size = new Size(160, 48),
                Anchor = AnchorStyles.Right | AnchorStyles.Bottom,
            };
            backButton.Click += (sender, e) => Shell.MoveToPreviousView();

            var footer = new Panel { Dock = DockStyle.Bottom, Height = 64 };
            backButton.Location = new Point(footer.Width - backButton.Width - 8, 8);
            footer.Controls.Add(backButton);

            Controls.Add(browser);
            Controls.Add(footer);

            AcceptButton = backButton;
            CancelButton = backButton;
        }

        public override bool RequiresExitConfirmation => false;

        protected override void OnDisplayingToUser(object obj)
        {
            base.OnDisplayingToUser(obj);
            try
            {
                browser.LoadHtml(aboutAndHelpService.GetHtml(), M2ConnectionConstants.SilhouetteWebUrl + "/help");
            }
            catch (Exception exception)
            {
                Log.Error("Unable to build the about page", exception);
                this.ErrorMessageBox(exception.Message, Resources.MessageBoxTitleError);
            }
        }
    }
}
