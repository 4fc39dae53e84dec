using System.Windows.Forms;
using Silhouette.Connect.Properties;

namespace Silhouette.Connect.UI.Components
{
    /// <summary>
    /// This user view is shown when the authorization process has timed out.
    /// </summary>
    /// <seealso cref="UserControl" />
    public partial class LoginTimedOut : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginTimedOut"/> class.
        /// </summary>
        public LoginTimedOut()
        {
            InitializeComponent();
            // Must follow InitializeComponent, whose placeholder text these localized strings
            // overwrite. In the reverse order the placeholders would show.
            lblTimedOut.Text = Resources.LoginTimeOut_TimeOut;
            lblTryAgain.Text = Resources.LoginTimeOut_TryAgain;
        }
    }
}
