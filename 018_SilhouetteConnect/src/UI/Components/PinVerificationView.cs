/*
 * Dialog view that asks for a PIN and returns to the previous shell view with OK only after the
 * embedded control accepts it, or with Cancel.
 */
using System;
using System.Windows.Forms;
using Silhouette.Common.Util;

namespace Silhouette.Connect.UI.Components
{
    public partial class PinVerificationView : ShellView
    {
        private readonly PinValidityDuration pinValidityDuration;
        public PinVerificationView(PinValidityDuration pinValidityDuration)
        {
            this.pinValidityDuration = pinValidityDuration;
            InitializeComponent();
        }
        
        private void ButtonCancelClick(object sender, EventArgs e)
        {
            Shell.MoveToPreviousView(DialogResult.Cancel);
        }

        private void ButtonOkClick(object sender, EventArgs e)
        {
            // On failure the view stays open, showing the control's error message for a retry.
            if (pinVerificationControl.ValidatePincode(this.pinValidityDuration))
            {
                Shell.MoveToPreviousView(DialogResult.OK);
            }
        }
    }
}
