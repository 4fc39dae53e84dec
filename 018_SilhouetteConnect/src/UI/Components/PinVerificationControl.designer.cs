using System.Drawing;
using System.Windows.Forms;

namespace Silhouette.Connect.UI.Components
{
    partial class PinVerificationControl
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
            this.lblResult = new Label();
            this.txtPin = new TextBox();
            this.label1 = new Label();
            this.SuspendLayout();
            // 
            // lblResult
            // 
            this.lblResult.AutoSize = true;
            this.lblResult.ForeColor = Color.Red;
            this.lblResult.Location = new Point(135, 75);
            this.lblResult.Name = "lblResult";
            this.lblResult.Size = new Size(53, 18);
            this.lblResult.TabIndex = 14;
            this.lblResult.Text = "Result";
            // 
            // txtPin
            // 
            this.txtPin.Location = new Point(138, 37);
            this.txtPin.Name = "txtPin";
            this.txtPin.Size = new Size(404, 25);
            this.txtPin.TabIndex = 13;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(37, 40);
            this.label1.Name = "label1";
            this.label1.Size = new Size(80, 18);
            this.label1.TabIndex = 12;
            this.label1.Text = "Enter Pin:";
            // 
            // PinVerificationControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.lblResult);
            this.Controls.Add(this.txtPin);
            this.Controls.Add(this.label1);
            this.Font = new Font("Verdana", 11F);
            this.Name = "PinVerificationControl";
            this.Size = new Size(596, 124);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        private Label lblResult;
        private TextBox txtPin;
        private Label label1;

        #region Components

        private System.ComponentModel.IContainer components = null;

        #endregion
    }
}
