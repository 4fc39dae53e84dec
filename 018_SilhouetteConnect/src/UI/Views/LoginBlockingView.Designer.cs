using System.Windows.Forms;

namespace Silhouette.Connect.UI.Views
{
    partial class LoginBlockingView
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginBlockingView));
            tblMain = new TableLayoutPanel();
            pnlFooter = new Panel();
            lblCopyright = new Label();
            lblVersion = new Label();
            tblCenter = new TableLayoutPanel();
            pnLoginContainer = new Panel();
            lblErrorMessage = new Label();
            pbLogo = new PictureBox();
            ctlLoginInProgress = new Silhouette.Connect.UI.Components.LoginInProgress();
            pnlHeader = new Panel();
            pbGaltetecLogo = new PictureBox();
            pnLoginLogoutButtons = new Panel();
            btnLogout = new Components.NinePatchButton();
            btnLogin = new Components.NinePatchButton();
            tblMain.SuspendLayout();
            pnlFooter.SuspendLayout();
            tblCenter.SuspendLayout();
            pnLoginContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pbLogo).BeginInit();
            pnlHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pbGaltetecLogo).BeginInit();
            pnLoginLogoutButtons.SuspendLayout();
            SuspendLayout();
            // 
            // tblMain
            // 
            tblMain.ColumnCount = 1;
            tblMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tblMain.Controls.Add(pnlFooter, 0, 4);
            tblMain.Controls.Add(tblCenter, 0, 2);
            tblMain.Controls.Add(pnlHeader, 0, 0);
            tblMain.Controls.Add(pnLoginLogoutButtons, 0, 3);
            tblMain.Dock = DockStyle.Fill;
            tblMain.Location = new System.Drawing.Point(0, 0);
            tblMain.Name = "tblMain";
            tblMain.RowCount = 5;
            tblMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 106F));
            tblMain.RowStyles.Add(new RowStyle(SizeType.Percent, 20.86957F));
            tblMain.RowStyles.Add(new RowStyle());
            tblMain.RowStyles.Add(new RowStyle(SizeType.Percent, 79.13043F));
            tblMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            tblMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            tblMain.Size = new System.Drawing.Size(1136, 609);
            tblMain.TabIndex = 1;
            // 
            // pnlFooter
            // 
            pnlFooter.BackColor = System.Drawing.Color.FromArgb(238, 238, 238);
            pnlFooter.Controls.Add(lblCopyright);
            pnlFooter.Controls.Add(lblVersion);
            pnlFooter.Dock = DockStyle.Fill;
            pnlFooter.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            pnlFooter.Location = new System.Drawing.Point(5, 562);
            pnlFooter.Margin = new Padding(5, 4, 5, 4);
            pnlFooter.Name = "pnlFooter";
            pnlFooter.Size = new System.Drawing.Size(1126, 43);
            pnlFooter.TabIndex = 4;
            // 
            // lblCopyright
            // 
            lblCopyright.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            lblCopyright.AutoSize = true;
            lblCopyright.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            lblCopyright.ForeColor = System.Drawing.Color.FromArgb(119, 119, 119);
            lblCopyright.Location = new System.Drawing.Point(5, 13);
            lblCopyright.Margin = new Padding(5, 0, 5, 0);
            lblCopyright.Name = "lblCopyright";
            lblCopyright.Size = new System.Drawing.Size(230, 22);
            lblCopyright.TabIndex = 2;
            lblCopyright.Text = "© GALTETEC Medical Limited";
            lblCopyright.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblVersion
            // 
            lblVersion.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            lblVersion.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            lblVersion.ForeColor = System.Drawing.Color.FromArgb(119, 119, 119);
            lblVersion.Location = new System.Drawing.Point(416, 13);
            lblVersion.Margin = new Padding(5, 0, 5, 0);
            lblVersion.Name = "lblVersion";
            lblVersion.Size = new System.Drawing.Size(703, 18);
            lblVersion.TabIndex = 3;
            lblVersion.Text = "(lblVersion)";
            lblVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tblCenter
            // 
            tblCenter.AutoSize = true;
            tblCenter.ColumnCount = 3;
            tblCenter.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50.03997F));
            tblCenter.ColumnStyles.Add(new ColumnStyle());
            tblCenter.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 49.96003F));
            tblCenter.Controls.Add(pnLoginContainer, 1, 0);
            tblCenter.Dock = DockStyle.Fill;
            tblCenter.Location = new System.Drawing.Point(3, 138);
            tblCenter.Name = "tblCenter";
            tblCenter.RowCount = 1;
            tblCenter.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tblCenter.Size = new System.Drawing.Size(1130, 306);
            tblCenter.TabIndex = 5;
            // 
            // pnLoginContainer
            // 
            pnLoginContainer.Controls.Add(lblErrorMessage);
            pnLoginContainer.Controls.Add(pbLogo);
            pnLoginContainer.Controls.Add(ctlLoginInProgress);
            pnLoginContainer.Location = new System.Drawing.Point(255, 3);
            pnLoginContainer.Name = "pnLoginContainer";
            pnLoginContainer.Size = new System.Drawing.Size(620, 300);
            pnLoginContainer.TabIndex = 21;
            // 
            // lblErrorMessage
            // 
            lblErrorMessage.AutoSize = true;
            lblErrorMessage.Location = new System.Drawing.Point(0, 117);
            lblErrorMessage.Name = "lblErrorMessage";
            lblErrorMessage.Size = new System.Drawing.Size(173, 25);
            lblErrorMessage.TabIndex = 27;
            lblErrorMessage.Text = "lblErrorMessage";
            // 
            // pbLogo
            // 
            pbLogo.Anchor = AnchorStyles.None;
            pbLogo.Image = (System.Drawing.Image)resources.GetObject("pbLogo.Image");
            pbLogo.Location = new System.Drawing.Point(103, 17);
            pbLogo.Margin = new Padding(20);
            pbLogo.MaximumSize = new System.Drawing.Size(390, 130);
            pbLogo.Name = "pbLogo";
            pbLogo.Size = new System.Drawing.Size(390, 94);
            pbLogo.SizeMode = PictureBoxSizeMode.Zoom;
            pbLogo.TabIndex = 18;
            pbLogo.TabStop = false;
            // 
            // ctlLoginInProgress
            // 
            ctlLoginInProgress.CancelButtonText = "&Cancel";
            ctlLoginInProgress.Font = new System.Drawing.Font("Verdana", 11F);
            ctlLoginInProgress.Location = new System.Drawing.Point(4, 117);
            ctlLoginInProgress.LoginMessage = "Log in via web browser\r\nYour default browser should open up automatically. If nothing happens try clicking the button below.";
            ctlLoginInProgress.Margin = new Padding(4);
            ctlLoginInProgress.Name = "ctlLoginInProgress";
            ctlLoginInProgress.OpenBrowserButtonText = "&Open your browser";
            ctlLoginInProgress.Size = new System.Drawing.Size(616, 185);
            ctlLoginInProgress.TabIndex = 26;
            // 
            // pnlHeader
            // 
            pnlHeader.Controls.Add(pbGaltetecLogo);
            pnlHeader.Dock = DockStyle.Fill;
            pnlHeader.Location = new System.Drawing.Point(3, 3);
            pnlHeader.Name = "pnlHeader";
            pnlHeader.Size = new System.Drawing.Size(1130, 100);
            pnlHeader.TabIndex = 6;
            // 
            // pbGaltetecLogo
            // 
            pbGaltetecLogo.Image = (System.Drawing.Image)resources.GetObject("pbGaltetecLogo.Image");
            pbGaltetecLogo.Location = new System.Drawing.Point(0, 0);
            pbGaltetecLogo.Margin = new Padding(5, 4, 5, 4);
            pbGaltetecLogo.Name = "pbGaltetecLogo";
            pbGaltetecLogo.Padding = new Padding(17, 14, 0, 0);
            pbGaltetecLogo.Size = new System.Drawing.Size(276, 98);
            pbGaltetecLogo.TabIndex = 5;
            pbGaltetecLogo.TabStop = false;
            // 
            // pnLoginLogoutButtons
            // 
            pnLoginLogoutButtons.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pnLoginLogoutButtons.Controls.Add(btnLogout);
            pnLoginLogoutButtons.Controls.Add(btnLogin);
            pnLoginLogoutButtons.Location = new System.Drawing.Point(3, 496);
            pnLoginLogoutButtons.Name = "pnLoginLogoutButtons";
            pnLoginLogoutButtons.Size = new System.Drawing.Size(1130, 59);
            pnLoginLogoutButtons.TabIndex = 7;
            // 
            // btnLogout
            // 
            btnLogout.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnLogout.DisabledImage = Properties.Resources.icon_exit_small_disabled;
            btnLogout.Image = Properties.Resources.icon_cancel;
            btnLogout.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btnLogout.Location = new System.Drawing.Point(2, 3);
            btnLogout.Margin = new Padding(33, 28, 33, 28);
            btnLogout.Name = "btnLogout";
            btnLogout.Padding = new Padding(20, 17, 20, 17);
            btnLogout.PaddingImageTextSpacing = 8;
            btnLogout.RepeatInterval = 128;
            btnLogout.Selected = false;
            btnLogout.Size = new System.Drawing.Size(197, 56);
            btnLogout.Style = Components.ButtonStyle.Grey;
            btnLogout.TabIndex = 23;
            btnLogout.Text = "(btnLogout)";
            btnLogout.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btnLogout.UseVisualStyleBackColor = true;
            btnLogout.Click += CtlLoginInProgress_Logout;
            // 
            // btnLogin
            // 
            btnLogin.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnLogin.DisabledImage = Properties.Resources.icon_logon_large_disabled;
            btnLogin.Image = Properties.Resources.icon_logon_large;
            btnLogin.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btnLogin.Location = new System.Drawing.Point(935, 3);
            btnLogin.Margin = new Padding(33, 28, 33, 28);
            btnLogin.Name = "btnLogin";
            btnLogin.Padding = new Padding(20, 17, 20, 17);
            btnLogin.PaddingImageTextSpacing = 8;
            btnLogin.RepeatInterval = 128;
            btnLogin.Selected = false;
            btnLogin.Size = new System.Drawing.Size(186, 56);
            btnLogin.Style = Components.ButtonStyle.Blue;
            btnLogin.TabIndex = 22;
            btnLogin.Tag = "";
            btnLogin.Text = "(btnLogin)";
            btnLogin.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btnLogin.TextImageRelation = TextImageRelation.ImageBeforeText;
            btnLogin.UseVisualStyleBackColor = true;
            btnLogin.Click += BtnLogin_Click;
            // 
            // LoginBlockingView
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(13F, 25F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(tblMain);
            Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            Margin = new Padding(4, 3, 4, 3);
            Name = "LoginBlockingView";
            Size = new System.Drawing.Size(1136, 609);
            tblMain.ResumeLayout(false);
            tblMain.PerformLayout();
            pnlFooter.ResumeLayout(false);
            pnlFooter.PerformLayout();
            tblCenter.ResumeLayout(false);
            pnLoginContainer.ResumeLayout(false);
            pnLoginContainer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pbLogo).EndInit();
            pnlHeader.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)pbGaltetecLogo).EndInit();
            pnLoginLogoutButtons.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
        private TableLayoutPanel tblMain;
        private Panel pnlFooter;
        private Label lblCopyright;
        private Label lblVersion;
        private TableLayoutPanel tblCenter;
        private Panel pnLoginContainer;
        private PictureBox pbLogo;
        private Panel pnlHeader;
        private PictureBox pbGaltetecLogo;
        private Components.LoginInProgress ctlLoginInProgress;
        private Components.NinePatchButton btnLogin;
        private Panel pnLoginLogoutButtons;
        private Components.NinePatchButton btnLogout;
        private Label lblErrorMessage;
    }
}
