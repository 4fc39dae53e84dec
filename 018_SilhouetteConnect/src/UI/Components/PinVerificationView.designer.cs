using System.Drawing;
using System.Windows.Forms;

namespace Silhouette.Connect.UI.Components
{
    partial class PinVerificationView
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.btnCancel = new NinePatchButton();
            this.btnOk = new NinePatchButton();
            this.pinVerificationControl = new Silhouette.Connect.UI.Components.PinVerificationControl();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
            this.btnCancel.DisabledImage = global::Silhouette.Connect.Properties.Resources.icon_cancel_disabled;
            this.btnCancel.Image = global::Silhouette.Connect.Properties.Resources.icon_cancel;
            this.btnCancel.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnCancel.Location = new Point(0, 109);
            this.btnCancel.Margin = new Padding(5, 4, 5, 4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Padding = new Padding(12);
            this.btnCancel.PaddingImageTextSpacing = 8;
            this.btnCancel.Selected = false;
            this.btnCancel.Size = new Size(148, 40);
            this.btnCancel.Style = ButtonStyle.Grey;
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.TextAlign = ContentAlignment.MiddleLeft;
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.ButtonCancelClick);
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnOk.DisabledImage = global::Silhouette.Connect.Properties.Resources.icon_yes_disabled;
            this.btnOk.Image = global::Silhouette.Connect.Properties.Resources.icon_yes;
            this.btnOk.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnOk.Location = new Point(452, 109);
            this.btnOk.Margin = new Padding(0);
            this.btnOk.Name = "btnOk";
            this.btnOk.Padding = new Padding(12);
            this.btnOk.PaddingImageTextSpacing = 8;
            this.btnOk.Selected = false;
            this.btnOk.Size = new Size(148, 40);
            this.btnOk.Style = ButtonStyle.Grey;
            this.btnOk.TabIndex = 7;
            this.btnOk.Text = "&Ok";
            this.btnOk.TextAlign = ContentAlignment.MiddleLeft;
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.ButtonOkClick);
            // 
            // pinVerificationControl
            // 
            this.pinVerificationControl.Font = new Font("Verdana", 11F);
            this.pinVerificationControl.Location = new Point(0, -18);
            this.pinVerificationControl.Name = "pinVerificationControl";
            this.pinVerificationControl.Size = new Size(596, 124);
            this.pinVerificationControl.TabIndex = 9;
            // 
            // PinVerificationView
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = Color.White;
            this.Controls.Add(this.pinVerificationControl);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Font = new Font("Verdana", 11F);
            this.Margin = new Padding(4);
            this.Name = "PinVerification";
            this.Size = new Size(600, 151);
            this.Title = "Enter Pin";
            this.ResumeLayout(false);
        }

        #endregion
        private NinePatchButton btnCancel;
        private NinePatchButton btnOk;
        private PinVerificationControl pinVerificationControl;

        #region Components

        private System.ComponentModel.IContainer components = null;

        #endregion
    }
}
