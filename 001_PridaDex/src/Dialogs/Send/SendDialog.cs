using System;
using System.Drawing;
using System.Windows.Forms;
using PridaDex.Properties;

namespace PridaDex.Dialogs.Send {
    public partial class SendDialog : Form {
        public delegate void OnStatusChanged_Delegate(object sender, StatusChangedEventArgs e);
        public delegate void OnDataSent_Delegate(object sender, ProgressBarEventArgs e);
        
        private bool canClose = false;
        private ExceptionData exceptData;

        private void emailSendDialog_Load(object sender, EventArgs e) {
            ((Bitmap)pictureBox1.Image).MakeTransparent(Color.FromArgb(240, 240, 240));

            // Requires the constructor taking ExceptionData, since only it sets exceptData.
            this.Text = exceptData.InData.Options.GetCustomText(MessageType.mtSendDialog_Caption);
        }

        private void emailSendDialog_FormClosing(object sender, FormClosingEventArgs e) {
            if (e.CloseReason == CloseReason.UserClosing) {
                // Only user closing is blocked until closeDialog runs; every other close reason
                // passes.
                e.Cancel = (!canClose);
                return;
            }

            e.Cancel = false;
        }

        public void onStatusChanged(object sender, StatusChangedEventArgs e) {
            if (!this.IsHandleCreated) {
                return;
            }

            if (!this.InvokeRequired) {
                Status.Text = e.Status;

                return;
            }

            // BeginInvoke queues the same handler on the UI thread without blocking the sending
            // thread; the handle check above matters because BeginInvoke needs a window handle.
            this.BeginInvoke(new OnStatusChanged_Delegate(onStatusChanged), new object[] {sender, e});
        }

        public void onDataSent(object sender, ProgressBarEventArgs e) {
            if (!this.IsHandleCreated) {
                return;
            }

            if (!this.InvokeRequired) {
                // Zero marks a new send and resets the range; Value must lie within 0 to 100.
                if (e.Percentage == 0) {
                    SendProgress.Minimum = 0;
                    SendProgress.Maximum = 100;
                }

                SendProgress.Value = e.Percentage;

                return;
            }

            this.BeginInvoke(new OnDataSent_Delegate(onDataSent), new object[] {sender, e});
        }

        public void closeDialog() {
            if(!this.IsHandleCreated) {
                return;
            }

            // Set before Close, because Close from code also arrives as UserClosing and would
            // otherwise be cancelled.
            canClose = true;
            this.Close();
        }

        public SendDialog() {
            InitializeComponent();
            Application.DoEvents();
        }

        public SendDialog(ExceptionData options) {
            exceptData = options;
            InitializeComponent();
            Application.DoEvents();
        }
    }
}
