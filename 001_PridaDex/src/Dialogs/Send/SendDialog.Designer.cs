using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PridaDex.Properties;

namespace PridaDex.Dialogs.Send {
    partial class SendDialog {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SendDialog));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.SendProgress = new System.Windows.Forms.ProgressBar();
            this.Status = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::PridaDex.Properties.Resources.email_icon;
            resources.ApplyResources(this.pictureBox1, RunTimeResource.PB1);
            this.pictureBox1.Name = RunTimeResource.PB1;
            this.pictureBox1.TabStop = false;
            // 
            // SendProgress
            // 
            resources.ApplyResources(this.SendProgress, RunTimeResource.SP);
            this.SendProgress.Name = RunTimeResource.SP;
            // 
            // Status
            // 
            resources.ApplyResources(this.Status, RunTimeResource.STATUS);
            this.Status.Name = RunTimeResource.STATUS;
            // 
            // SendDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.Status);
            this.Controls.Add(this.SendProgress);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = RunTimeResource.SD;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.emailSendDialog_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.emailSendDialog_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ProgressBar SendProgress;
        private System.Windows.Forms.Label Status;
    }
}
