namespace Silhouette.Connect.UI.Components
{
    partial class LoginInProgress
    {
        private System.ComponentModel.IContainer components = null;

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
            lblLogInViaBrowser = new System.Windows.Forms.Label();
            btnOpenBrowser = new NinePatchButton();
            tlpMainLayout = new System.Windows.Forms.TableLayoutPanel();
            pbLoginWait = new System.Windows.Forms.ProgressBar();
            pnlButtons = new System.Windows.Forms.Panel();
            btnCancel = new NinePatchButton();
            tlpMainLayout.SuspendLayout();
            pnlButtons.SuspendLayout();
            SuspendLayout();
            // 
            // lblLogInViaBrowser
            // 
            lblLogInViaBrowser.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            lblLogInViaBrowser.AutoSize = true;
            lblLogInViaBrowser.Location = new System.Drawing.Point(4, 40);
            lblLogInViaBrowser.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            lblLogInViaBrowser.Name = "lblLogInViaBrowser";
            lblLogInViaBrowser.Size = new System.Drawing.Size(592, 18);
            lblLogInViaBrowser.TabIndex = 0;
            lblLogInViaBrowser.Text = "(lblLogInViaBrowser)";
            lblLogInViaBrowser.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // btnOpenBrowser
            // 
            btnOpenBrowser.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnOpenBrowser.DisabledImage = Properties.Resources.icon_browser_disabled;
            btnOpenBrowser.Image = Properties.Resources.icon_browser;
            btnOpenBrowser.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btnOpenBrowser.Location = new System.Drawing.Point(378, 4);
            btnOpenBrowser.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            btnOpenBrowser.Name = "btnOpenBrowser";
            btnOpenBrowser.Padding = new System.Windows.Forms.Padding(12);
            btnOpenBrowser.PaddingImageTextSpacing = 10;
            btnOpenBrowser.RepeatInterval = 128;
            btnOpenBrowser.Selected = false;
            btnOpenBrowser.Size = new System.Drawing.Size(214, 56);
            btnOpenBrowser.Style = ButtonStyle.Grey;
            btnOpenBrowser.TabIndex = 2;
            btnOpenBrowser.Text = "(btnOpenBrowser)";
            btnOpenBrowser.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btnOpenBrowser.UseVisualStyleBackColor = true;
            btnOpenBrowser.Click += BtnOpenBrowser_Click;
            // 
            // tlpMainLayout
            // 
            tlpMainLayout.ColumnCount = 1;
            tlpMainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlpMainLayout.Controls.Add(pbLoginWait, 0, 0);
            tlpMainLayout.Controls.Add(lblLogInViaBrowser, 0, 1);
            tlpMainLayout.Controls.Add(pnlButtons, 0, 2);
            tlpMainLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            tlpMainLayout.Location = new System.Drawing.Point(0, 0);
            tlpMainLayout.Name = "tlpMainLayout";
            tlpMainLayout.RowCount = 3;
            tlpMainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            tlpMainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlpMainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 70F));
            tlpMainLayout.Size = new System.Drawing.Size(600, 287);
            tlpMainLayout.TabIndex = 9;
            // 
            // pbLoginWait
            // 
            pbLoginWait.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            pbLoginWait.Location = new System.Drawing.Point(3, 8);
            pbLoginWait.Name = "pbLoginWait";
            pbLoginWait.Size = new System.Drawing.Size(594, 23);
            pbLoginWait.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            pbLoginWait.TabIndex = 7;
            // 
            // pnlButtons
            // 
            pnlButtons.Controls.Add(btnOpenBrowser);
            pnlButtons.Controls.Add(btnCancel);
            pnlButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            pnlButtons.Location = new System.Drawing.Point(3, 220);
            pnlButtons.Name = "pnlButtons";
            pnlButtons.Size = new System.Drawing.Size(594, 64);
            pnlButtons.TabIndex = 8;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            btnCancel.DisabledImage = Properties.Resources.icon_cancel_disabled;
            btnCancel.Image = Properties.Resources.icon_cancel;
            btnCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btnCancel.Location = new System.Drawing.Point(1, 4);
            btnCancel.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            btnCancel.Name = "btnCancel";
            btnCancel.Padding = new System.Windows.Forms.Padding(12);
            btnCancel.PaddingImageTextSpacing = 8;
            btnCancel.RepeatInterval = 128;
            btnCancel.Selected = false;
            btnCancel.Size = new System.Drawing.Size(214, 56);
            btnCancel.Style = ButtonStyle.Grey;
            btnCancel.TabIndex = 1;
            btnCancel.Text = "(btnCancel)";
            btnCancel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += BtnCancel_Click;
            // 
            // LoginInProgress
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(tlpMainLayout);
            Font = new System.Drawing.Font("Verdana", 11F);
            Margin = new System.Windows.Forms.Padding(4);
            Name = "LoginInProgress";
            Size = new System.Drawing.Size(600, 287);
            tlpMainLayout.ResumeLayout(false);
            tlpMainLayout.PerformLayout();
            pnlButtons.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label lblLogInViaBrowser;
        private NinePatchButton btnOpenBrowser;
        private System.Windows.Forms.TableLayoutPanel tlpMainLayout;
        private System.Windows.Forms.ProgressBar pbLoginWait;
        private System.Windows.Forms.Panel pnlButtons;
        private NinePatchButton btnCancel;
    }
}
