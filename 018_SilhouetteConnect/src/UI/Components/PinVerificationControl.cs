/*
 * Checks the typed PIN against the client code from the machine-level license file for a given
 * validity duration, showing a red message on failure.
 */
using System.Windows.Forms;
using Silhouette.Common.Util;
using Silhouette.Connect.Configuration;
using Silhouette.License;

namespace Silhouette.Connect.UI.Components
{
    public partial class PinVerificationControl : UserControl
    {
        public PinVerificationControl()
        {
            InitializeComponent();
            // Clears the designer's placeholder text so no message shows until a check fails.
            lblResult.Text = string.Empty;
        }

        public bool ValidatePincode(PinValidityDuration pinValidityDuration)
        {            
            using (var pinGenerator = new PinGenerator())
            {
                // A new license object is built from the license path on each call.
                var licFile = new SilhouetteConnectLicense(new DirectoryManager(null, DirectoryManagerMode.MachineSettingsValue).LicenseFilePath);
                var isPinVaid = pinGenerator.ValidatePin(txtPin.Text, pinValidityDuration, licFile.ClientCode);
                if(!isPinVaid)
                {
                    lblResult.Text = "Invalid Pin";
                    return false;
                }
                return true;
            }
        }
    }
}
