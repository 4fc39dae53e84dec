namespace Silhouette.Connect.UI.Views.ApplicationStartup
{
    partial class StartupView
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartupView));
            this.tblMain = new System.Windows.Forms.TableLayoutPanel();
            this.pnlFooter = new System.Windows.Forms.Panel();
            this.lblCopyright = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.tblCenter = new System.Windows.Forms.TableLayoutPanel();
            this.pnlLogoContainer = new System.Windows.Forms.Panel();
            this.pbLogo = new System.Windows.Forms.PictureBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.pnlHeader = new System.Windows.Forms.Panel();
            this.pbGaltetecLogo = new System.Windows.Forms.PictureBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.tblMain.SuspendLayout();
            this.pnlFooter.SuspendLayout();
            this.tblCenter.SuspendLayout();
            this.pnlLogoContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).BeginInit();
            this.pnlHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbGaltetecLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // tblMain
            // 
            this.tblMain.ColumnCount = 1;
            this.tblMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblMain.Controls.Add(this.pnlFooter, 0, 4);
            this.tblMain.Controls.Add(this.tblCenter, 0, 2);
            this.tblMain.Controls.Add(this.pnlHeader, 0, 0);
            this.tblMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tblMain.Location = new System.Drawing.Point(0, 0);
            this.tblMain.Name = "tblMain";
            this.tblMain.RowCount = 5;
            this.tblMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 106F));
            this.tblMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tblMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tblMain.Size = new System.Drawing.Size(1428, 881);
            this.tblMain.TabIndex = 0;
            // 
            // pnlFooter
            // 
            this.pnlFooter.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(238)))), ((int)(((byte)(238)))));
            this.pnlFooter.Controls.Add(this.lblCopyright);
            this.pnlFooter.Controls.Add(this.lblVersion);
            this.pnlFooter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlFooter.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pnlFooter.Location = new System.Drawing.Point(5, 834);
            this.pnlFooter.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.pnlFooter.Name = "pnlFooter";
            this.pnlFooter.Size = new System.Drawing.Size(1418, 43);
            this.pnlFooter.TabIndex = 4;
            // 
            // lblCopyright
            // 
            this.lblCopyright.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblCopyright.AutoSize = true;
            this.lblCopyright.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCopyright.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(119)))), ((int)(((byte)(119)))), ((int)(((byte)(119)))));
            this.lblCopyright.Location = new System.Drawing.Point(5, 13);
            this.lblCopyright.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblCopyright.Name = "lblCopyright";
            this.lblCopyright.Size = new System.Drawing.Size(173, 17);
            this.lblCopyright.TabIndex = 2;
            this.lblCopyright.Text = "© Northwind Imaging Co.";
            this.lblCopyright.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblVersion
            // 
            this.lblVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.lblVersion.Font = new System.Drawing.Font("Arial", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVersion.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(119)))), ((int)(((byte)(119)))), ((int)(((byte)(119)))));
            this.lblVersion.Location = new System.Drawing.Point(708, 13);
            this.lblVersion.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(703, 18);
            this.lblVersion.TabIndex = 3;
            this.lblVersion.Text = "(lblVersion)";
            this.lblVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tblCenter
            // 
            this.tblCenter.AutoSize = true;
            this.tblCenter.ColumnCount = 3;
            this.tblCenter.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblCenter.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tblCenter.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tblCenter.Controls.Add(this.pnlLogoContainer, 1, 0);
            this.tblCenter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tblCenter.Location = new System.Drawing.Point(3, 360);
            this.tblCenter.Name = "tblCenter";
            this.tblCenter.RowCount = 1;
            this.tblCenter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tblCenter.Size = new System.Drawing.Size(1422, 216);
            this.tblCenter.TabIndex = 5;
            // 
            // pnlLogoContainer
            // 
            this.pnlLogoContainer.Controls.Add(this.pbLogo);
            this.pnlLogoContainer.Controls.Add(this.lblStatus);
            this.pnlLogoContainer.Controls.Add(this.progressBar1);
            this.pnlLogoContainer.Location = new System.Drawing.Point(506, 3);
            this.pnlLogoContainer.Name = "pnlLogoContainer";
            this.pnlLogoContainer.Size = new System.Drawing.Size(410, 210);
            this.pnlLogoContainer.TabIndex = 21;
            // 
            // pbLogo
            // 
            this.pbLogo.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pbLogo.Image = global::Silhouette.Connect.Properties.Resources.SilhouetteConnect_Logo_with_long_tagline_2021;
            this.pbLogo.Location = new System.Drawing.Point(11, 0);
            this.pbLogo.Margin = new System.Windows.Forms.Padding(20);
            this.pbLogo.MaximumSize = new System.Drawing.Size(390, 130);
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.Size = new System.Drawing.Size(390, 130);
            this.pbLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbLogo.TabIndex = 18;
            this.pbLogo.TabStop = false;
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.Location = new System.Drawing.Point(0, 139);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(410, 23);
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 22;
            // 
            // pnlHeader
            // 
            this.pnlHeader.Controls.Add(this.pbGaltetecLogo);
            this.pnlHeader.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlHeader.Location = new System.Drawing.Point(3, 3);
            this.pnlHeader.Name = "pnlHeader";
            this.pnlHeader.Size = new System.Drawing.Size(1422, 100);
            this.pnlHeader.TabIndex = 6;
            // 
            // pbGaltetecLogo
            // 
            this.pbGaltetecLogo.Image = ((System.Drawing.Image)(resources.GetObject("pbGaltetecLogo.Image")));
            this.pbGaltetecLogo.Location = new System.Drawing.Point(0, 0);
            this.pbGaltetecLogo.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.pbGaltetecLogo.Name = "pbGaltetecLogo";
            this.pbGaltetecLogo.Padding = new System.Windows.Forms.Padding(17, 14, 0, 0);
            this.pbGaltetecLogo.Size = new System.Drawing.Size(276, 98);
            this.pbGaltetecLogo.TabIndex = 5;
            this.pbGaltetecLogo.TabStop = false;
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(0, 170);
            this.lblStatus.Margin = new System.Windows.Forms.Padding(0);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(410, 40);
            this.lblStatus.TabIndex = 23;
            this.lblStatus.Text = "status";
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // StartupView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tblMain);
            this.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.Name = "StartupView";
            this.Size = new System.Drawing.Size(1428, 881);
            this.tblMain.ResumeLayout(false);
            this.tblMain.PerformLayout();
            this.pnlFooter.ResumeLayout(false);
            this.pnlFooter.PerformLayout();
            this.tblCenter.ResumeLayout(false);
            this.pnlLogoContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).EndInit();
            this.pnlHeader.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbGaltetecLogo)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tblMain;
        private System.Windows.Forms.Panel pnlFooter;
        private System.Windows.Forms.Label lblCopyright;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.TableLayoutPanel tblCenter;
        private System.Windows.Forms.Panel pnlLogoContainer;
        private System.Windows.Forms.PictureBox pbLogo;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Panel pnlHeader;
        private System.Windows.Forms.PictureBox pbGaltetecLogo;
        private System.Windows.Forms.Label lblStatus;
    }
}
