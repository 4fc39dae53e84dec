using System;
using System.Web.Http;
using System.Windows.Forms;
using Silhouette.Common.EventAggregation;
using Silhouette.Connect.UI;
using Silhouette.Connect.UI.Views;

namespace Silhouette.Connect.Controllers
{
    /// <summary>
    /// Lets the web application in the embedded browser move the program's own windows: GET navigate/{action}
    /// through the "OutsideApi" route. The move runs on the UI thread after the answer is sent.
    /// </summary>
    public class NavigateController : ApiController
    {
        private readonly IEventAggregator eventAggregator;

        public NavigateController(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
        }

        /// <summary>
        /// Opens patient management, where patients are moved between this device and the sync server.
        /// </summary>
        [HttpGet]
        public IHttpActionResult PatientManagement()
        {
            return OnShell(shell => shell.MoveToView(new PatientManagementView(eventAggregator), TransitionEffect.SlideUp));
        }

        /// <summary>
        /// Signs the user out and goes back to the login view.
        /// </summary>
        [HttpGet]
        public IHttpActionResult Logout()
        {
            return OnShell(shell => shell.MoveToLoginView());
        }

        [HttpGet]
        public IHttpActionResult Exit()
        {
            return OnShell(shell => shell.ExitApplication());
        }

        private IHttpActionResult OnShell(Action<IShell> action)
        {
            if (!(Program.MainForm is Control shellControl) || shellControl.IsDisposed)
            {
                return NotFound();
            }

            shellControl.BeginInvoke(new Action(() => action(Program.MainForm)));
            return Ok();
        }
    }
}
