namespace Silhouette.Connect.UI.Components
{
    partial class LoginTimedOut
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            pbIcon = new System.Windows.Forms.PictureBox();
            lblTimedOut = new System.Windows.Forms.Label();
            lblTryAgain = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)pbIcon).BeginInit();
            SuspendLayout();
            // 
            // pbIcon
            // 
            pbIcon.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            pbIcon.Image = Properties.Resources.dialog_warning;
            pbIcon.InitialImage = null;
            pbIcon.Location = new System.Drawing.Point(0, 0);
            pbIcon.Name = "pbIcon";
            pbIcon.Size = new System.Drawing.Size(250, 104);
            pbIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            pbIcon.TabIndex = 0;
            pbIcon.TabStop = false;
            // 
            // lblTimedOut
            // 
            lblTimedOut.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            lblTimedOut.Location = new System.Drawing.Point(0, 107);
            lblTimedOut.Name = "lblTimedOut";
            lblTimedOut.Size = new System.Drawing.Size(250, 51);
            lblTimedOut.TabIndex = 1;
            lblTimedOut.Text = "(lblTimedOut)";
            lblTimedOut.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblTryAgain
            // 
            lblTryAgain.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            lblTryAgain.Location = new System.Drawing.Point(0, 158);
            lblTryAgain.Name = "lblTryAgain";
            lblTryAgain.Size = new System.Drawing.Size(250, 59);
            lblTryAgain.TabIndex = 2;
            lblTryAgain.Text = "(lblTryAgain)";
            lblTryAgain.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // LoginTimedOut
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(lblTryAgain);
            Controls.Add(lblTimedOut);
            Controls.Add(pbIcon);
            Font = new System.Drawing.Font("Verdana", 11.25F);
            Margin = new System.Windows.Forms.Padding(4);
            Name = "LoginTimedOut";
            Size = new System.Drawing.Size(250, 224);
            ((System.ComponentModel.ISupportInitialize)pbIcon).EndInit();
            ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.PictureBox pbIcon;
        private System.Windows.Forms.Label lblTimedOut;
        private System.Windows.Forms.Label lblTryAgain;
    }
}
