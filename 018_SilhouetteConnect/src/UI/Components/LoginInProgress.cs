using System;
using System.Windows.Forms;
using Silhouette.Connect.Properties;

namespace Silhouette.Connect.UI.Components
{
    /// <summary>
    /// This user view is shown when the authorization process has been started and is in progress.
    /// </summary>
    /// <seealso cref="System.Windows.Forms.UserControl" />
    public partial class LoginInProgress : UserControl
    {
        /// <summary>
        /// Occurs when cancel button is pressed.
        /// </summary>

        public event EventHandler Cancel;
        /// <summary>
        /// Occurs when Open browser button is pressed.
        /// </summary>
        public event EventHandler OpenBrowser;

        /// <summary>
        /// Gets or sets the open browser button text.
        /// </summary>
        public string OpenBrowserButtonText
        {
            // Goes straight to the button, so a value set here replaces the localized text
            // assigned in the constructor.
            get => btnOpenBrowser.Text;
            set => btnOpenBrowser.Text = value;
        }

        /// <summary>
        /// Gets or sets the cancel button text.
        /// </summary>
        public string CancelButtonText
        {
            get => btnCancel.Text;
            set => btnCancel.Text = value;
        }

        /// <summary>
        /// Gets or sets the login message.
        /// </summary>
        public string LoginMessage
        {
            get => lblLogInViaBrowser.Text;
            set => lblLogInViaBrowser.Text = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginInProgress"/> class.
        /// </summary>
        public LoginInProgress()
        {
            InitializeComponent();
            // Runs after InitializeComponent, which fills the label and buttons with placeholder
            // text. In the reverse order the placeholders would stay on screen.
            lblLogInViaBrowser.Text = Resources.LoginControl_SignInBrowser;
            btnOpenBrowser.Text = Resources.LoginControl_OpenBrowserButton;
            btnCancel.Text = Resources.LoginControl_CancelButton;
        }

        #region Event Handlers
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // With no subscriber the click does nothing. The sender is this control, not the
            // button, so handlers see the view that raised the event.
            Cancel?.Invoke(this, EventArgs.Empty);
        }

        private void BtnOpenBrowser_Click(object sender, EventArgs e)
        {
            OpenBrowser?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
