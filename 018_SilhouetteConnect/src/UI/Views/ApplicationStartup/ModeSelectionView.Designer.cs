namespace Silhouette.Connect.UI.Views.ApplicationStartup
{
    using System.Drawing;
    using System.Windows.Forms;
    using Silhouette.Connect.Properties;
    using Silhouette.Connect.UI.Components;

    public partial class ModeSelectionView
    {
        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tblMain;
        private Panel pnlHeader;
        private PictureBox pbGaltetecLogo;
        private Panel pnlFooter;
        private Label lblCopyright;
        private Label lblVersion;
        private TableLayoutPanel tblCenter;
        private GroupBox grpSyncControls;
        private ValidationError lblSyncUrlErrorStar;
        private TextBox txtSyncUrl;
        private Label lblSyncUrl;
        private Label lblSyncUseProxy;
        private Label lblSyncProxyUrl;
        private ValidationError lblProxyUrlError;
        private TextBox txtProxyUrl;
        private CheckBox chkUseProxyServer;
        private NinePatchButton btnSave;
        private ToolTip toolTips;
        private GroupBox grpSelectMode;
        private RadioButton btnReset;
        private RadioButton btnSyncing;
        private RadioButton btnStandalone;
        private Panel pnlCenter;
        private Label lblTitle;
        private Label lblResetDetails;
        private Label lblSyncingDetail;
        private Label lblStandaloneDetail;
        private LinkLabel linkAdvanced;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tblMain = new TableLayoutPanel();
            this.pnlFooter = new Panel();
            this.lblCopyright = new Label();
            this.lblVersion = new Label();
            this.pnlHeader = new Panel();
            this.pbGaltetecLogo = new PictureBox();
            this.tblCenter = new TableLayoutPanel();
            this.pnlCenter = new Panel();
            this.lblTitle = new Label();
            this.btnSave = new NinePatchButton();
            this.grpSelectMode = new GroupBox();
            this.linkAdvanced = new LinkLabel();
            this.lblSyncingDetail = new Label();
            this.lblStandaloneDetail = new Label();
            this.lblResetDetails = new Label();
            this.btnReset = new RadioButton();
            this.grpSyncControls = new GroupBox();
            this.lblSyncUseProxy = new Label();
            this.lblSyncProxyUrl = new Label();
            this.lblProxyUrlError = new ValidationError();
            this.txtProxyUrl = new TextBox();
            this.chkUseProxyServer = new CheckBox();
            this.lblSyncUrlErrorStar = new ValidationError();
            this.txtSyncUrl = new TextBox();
            this.lblSyncUrl = new Label();
            this.btnSyncing = new RadioButton();
            this.btnStandalone = new RadioButton();
            this.toolTips = new ToolTip(this.components);
            this.tblMain.SuspendLayout();
            this.pnlFooter.SuspendLayout();
            this.pnlHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbGaltetecLogo)).BeginInit();
            this.tblCenter.SuspendLayout();
            this.pnlCenter.SuspendLayout();
            this.grpSelectMode.SuspendLayout();
            this.grpSyncControls.SuspendLayout();
            this.SuspendLayout();

            // tblMain
            this.tblMain.ColumnCount = 1;
            this.tblMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tblMain.Controls.Add(this.pnlFooter, 0, 2);
            this.tblMain.Controls.Add(this.pnlHeader, 0, 0);
            this.tblMain.Controls.Add(this.tblCenter, 0, 1);
            this.tblMain.Dock = DockStyle.Fill;
            this.tblMain.Location = new Point(0, 0);
            this.tblMain.Margin = new Padding(5, 4, 5, 4);
            this.tblMain.Name = "tblMain";
            this.tblMain.RowCount = 3;
            this.tblMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 106F));
            this.tblMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tblMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            this.tblMain.Size = new Size(1185, 766);
            this.tblMain.TabIndex = 1;

            // pnlFooter
            this.pnlFooter.BackColor = Color.FromArgb(238, 238, 238);
            this.pnlFooter.Controls.Add(this.lblCopyright);
            this.pnlFooter.Controls.Add(this.lblVersion);
            this.pnlFooter.Dock = DockStyle.Fill;
            this.pnlFooter.Font = new Font("Verdana", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.pnlFooter.Location = new Point(5, 720);
            this.pnlFooter.Margin = new Padding(5, 4, 5, 4);
            this.pnlFooter.Name = "pnlFooter";
            this.pnlFooter.Size = new Size(1175, 42);
            this.pnlFooter.TabIndex = 7;

            // lblCopyright
            this.lblCopyright.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.lblCopyright.AutoSize = true;
            this.lblCopyright.Font = new Font("Arial", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblCopyright.ForeColor = Color.FromArgb(119, 119, 119);
            this.lblCopyright.Location = new Point(5, 12);
            this.lblCopyright.Margin = new Padding(5, 0, 5, 0);
            this.lblCopyright.Name = "lblCopyright";
            this.lblCopyright.Size = new Size(230, 22);
            this.lblCopyright.TabIndex = 2;
            this.lblCopyright.Text = "© GALTETEC Medical Limited";
            this.lblCopyright.TextAlign = ContentAlignment.MiddleLeft;

            // lblVersion
            this.lblVersion.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.lblVersion.Font = new Font("Arial", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblVersion.ForeColor = Color.FromArgb(119, 119, 119);
            this.lblVersion.Location = new Point(465, 12);
            this.lblVersion.Margin = new Padding(5, 0, 5, 0);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new Size(703, 18);
            this.lblVersion.TabIndex = 3;
            this.lblVersion.Text = "(lblVersion)";
            this.lblVersion.TextAlign = ContentAlignment.MiddleRight;

            // pnlHeader
            this.pnlHeader.Controls.Add(this.pbGaltetecLogo);
            this.pnlHeader.Dock = DockStyle.Fill;
            this.pnlHeader.Location = new Point(5, 4);
            this.pnlHeader.Margin = new Padding(5, 4, 5, 4);
            this.pnlHeader.Name = "pnlHeader";
            this.pnlHeader.Size = new Size(1175, 98);
            this.pnlHeader.TabIndex = 6;

            // pbGaltetecLogo
            this.pbGaltetecLogo.Image = Resources.galtetec_medical_logo;
            this.pbGaltetecLogo.Location = new Point(0, 0);
            this.pbGaltetecLogo.Margin = new Padding(5, 4, 5, 4);
            this.pbGaltetecLogo.Name = "pbGaltetecLogo";
            this.pbGaltetecLogo.Padding = new Padding(17, 14, 0, 0);
            this.pbGaltetecLogo.Size = new Size(276, 98);
            this.pbGaltetecLogo.TabIndex = 4;
            this.pbGaltetecLogo.TabStop = false;

            // tblCenter
            this.tblCenter.ColumnCount = 3;
            this.tblCenter.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tblCenter.ColumnStyles.Add(new ColumnStyle());
            this.tblCenter.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tblCenter.Controls.Add(this.pnlCenter, 1, 0);
            this.tblCenter.Dock = DockStyle.Fill;
            this.tblCenter.Location = new Point(3, 109);
            this.tblCenter.Name = "tblCenter";
            this.tblCenter.RowCount = 1;
            this.tblCenter.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tblCenter.Size = new Size(1179, 604);
            this.tblCenter.TabIndex = 8;

            // pnlCenter
            this.pnlCenter.Controls.Add(this.lblTitle);
            this.pnlCenter.Controls.Add(this.btnSave);
            this.pnlCenter.Controls.Add(this.grpSelectMode);
            this.pnlCenter.Dock = DockStyle.Fill;
            this.pnlCenter.Location = new Point(189, 3);
            this.pnlCenter.MinimumSize = new Size(800, 500);
            this.pnlCenter.Name = "pnlCenter";
            this.pnlCenter.Size = new Size(800, 598);
            this.pnlCenter.TabIndex = 9;

            // lblTitle
            this.lblTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblTitle.Font = new Font("Verdana", 15.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.Location = new Point(4, 8);
            this.lblTitle.Margin = new Padding(3, 5, 3, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(793, 25);
            this.lblTitle.TabIndex = 9;
            this.lblTitle.Text = "SilhouetteConnect Setup";
            this.lblTitle.TextAlign = ContentAlignment.TopCenter;

            // btnSave
            this.btnSave.DisabledImage = Resources.icon_yes_disabled;
            this.btnSave.Image = Resources.icon_yes;
            this.btnSave.ImageAlign = ContentAlignment.MiddleLeft;
            this.btnSave.Location = new Point(664, 474);
            this.btnSave.Name = "btnSave";
            this.btnSave.Padding = new Padding(12);
            this.btnSave.PaddingImageTextSpacing = 10;
            this.btnSave.RepeatInterval = 128;
            this.btnSave.Selected = false;
            this.btnSave.Size = new Size(133, 47);
            this.btnSave.Style = ButtonStyle.Blue;
            this.btnSave.TabIndex = 7;
            this.btnSave.Text = "Apply";
            this.btnSave.TextAlign = ContentAlignment.MiddleLeft;
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.BtnSave_Click);

            // grpSelectMode
            this.grpSelectMode.Controls.Add(this.linkAdvanced);
            this.grpSelectMode.Controls.Add(this.lblSyncingDetail);
            this.grpSelectMode.Controls.Add(this.lblStandaloneDetail);
            this.grpSelectMode.Controls.Add(this.lblResetDetails);
            this.grpSelectMode.Controls.Add(this.btnReset);
            this.grpSelectMode.Controls.Add(this.grpSyncControls);
            this.grpSelectMode.Controls.Add(this.btnSyncing);
            this.grpSelectMode.Controls.Add(this.btnStandalone);
            this.grpSelectMode.Location = new Point(0, 42);
            this.grpSelectMode.Name = "grpSelectMode";
            this.grpSelectMode.Padding = new Padding(0);
            this.grpSelectMode.Size = new Size(800, 414);
            this.grpSelectMode.TabIndex = 8;
            this.grpSelectMode.TabStop = false;

            // linkAdvanced
            this.linkAdvanced.AutoSize = true;
            this.linkAdvanced.Location = new Point(36, 306);
            this.linkAdvanced.Name = "linkAdvanced";
            this.linkAdvanced.Size = new Size(109, 25);
            this.linkAdvanced.TabIndex = 10;
            this.linkAdvanced.TabStop = true;
            this.linkAdvanced.Text = "Advanced";
            this.linkAdvanced.LinkClicked += new LinkLabelLinkClickedEventHandler(this.LinkAdvanced_LinkClicked);

            // lblSyncingDetail
            this.lblSyncingDetail.AutoSize = true;
            this.lblSyncingDetail.Location = new Point(32, 120);
            this.lblSyncingDetail.Name = "lblSyncingDetail";
            this.lblSyncingDetail.Size = new Size(44, 25);
            this.lblSyncingDetail.TabIndex = 9;
            this.lblSyncingDetail.Text = "##";

            // lblStandaloneDetail
            this.lblStandaloneDetail.AutoSize = true;
            this.lblStandaloneDetail.Location = new Point(32, 53);
            this.lblStandaloneDetail.Name = "lblStandaloneDetail";
            this.lblStandaloneDetail.Size = new Size(44, 25);
            this.lblStandaloneDetail.TabIndex = 8;
            this.lblStandaloneDetail.Text = "##";

            // lblResetDetails
            this.lblResetDetails.ForeColor = Color.Red;
            this.lblResetDetails.Location = new Point(32, 366);
            this.lblResetDetails.Name = "lblResetDetails";
            this.lblResetDetails.Size = new Size(739, 41);
            this.lblResetDetails.TabIndex = 7;
            this.lblResetDetails.Text = "##";
            this.lblResetDetails.Visible = false;

            // btnReset
            this.btnReset.AutoSize = true;
            this.btnReset.Font = new Font("Verdana", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btnReset.Location = new Point(20, 336);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new Size(393, 29);
            this.btnReset.TabIndex = 2;
            this.btnReset.TabStop = true;
            this.btnReset.Text = "Remove SilhouetteConnect Data";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Visible = false;
            this.btnReset.CheckedChanged += new System.EventHandler(this.Mode_CheckedChanged);

            // grpSyncControls
            this.grpSyncControls.Controls.Add(this.lblSyncUseProxy);
            this.grpSyncControls.Controls.Add(this.lblSyncProxyUrl);
            this.grpSyncControls.Controls.Add(this.lblProxyUrlError);
            this.grpSyncControls.Controls.Add(this.txtProxyUrl);
            this.grpSyncControls.Controls.Add(this.chkUseProxyServer);
            this.grpSyncControls.Controls.Add(this.lblSyncUrlErrorStar);
            this.grpSyncControls.Controls.Add(this.txtSyncUrl);
            this.grpSyncControls.Controls.Add(this.lblSyncUrl);
            this.grpSyncControls.Location = new Point(25, 144);
            this.grpSyncControls.Name = "grpSyncControls";
            this.grpSyncControls.Size = new Size(750, 155);
            this.grpSyncControls.TabIndex = 6;
            this.grpSyncControls.TabStop = false;
            this.grpSyncControls.Text = "Synchronization Settings";

            // lblSyncUseProxy
            this.lblSyncUseProxy.AutoSize = true;
            this.lblSyncUseProxy.Font = new Font("Verdana", 11F);
            this.lblSyncUseProxy.Location = new Point(99, 74);
            this.lblSyncUseProxy.Name = "lblSyncUseProxy";
            this.lblSyncUseProxy.Size = new Size(105, 23);
            this.lblSyncUseProxy.TabIndex = 10;
            this.lblSyncUseProxy.Text = "Use Proxy";
            this.lblSyncUseProxy.TextAlign = ContentAlignment.TopRight;

            // lblSyncProxyUrl
            this.lblSyncProxyUrl.AutoSize = true;
            this.lblSyncProxyUrl.Font = new Font("Verdana", 11F);
            this.lblSyncProxyUrl.Location = new Point(98, 111);
            this.lblSyncProxyUrl.Name = "lblSyncProxyUrl";
            this.lblSyncProxyUrl.Size = new Size(108, 23);
            this.lblSyncProxyUrl.TabIndex = 12;
            this.lblSyncProxyUrl.Text = "Proxy URL";
            this.lblSyncProxyUrl.TextAlign = ContentAlignment.TopRight;

            // lblProxyUrlError
            this.lblProxyUrlError.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.lblProxyUrlError.Location = new Point(715, 111);
            this.lblProxyUrlError.Margin = new Padding(0);
            this.lblProxyUrlError.MinimumSize = new Size(20, 20);
            this.lblProxyUrlError.Name = "lblProxyUrlError";
            this.lblProxyUrlError.Size = new Size(31, 24);
            this.lblProxyUrlError.TabIndex = 14;
            this.lblProxyUrlError.Visible = false;

            // txtProxyUrl
            this.txtProxyUrl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtProxyUrl.Font = new Font("Verdana", 11F);
            this.txtProxyUrl.Location = new Point(186, 109);
            this.txtProxyUrl.Margin = new Padding(0);
            this.txtProxyUrl.Name = "txtProxyUrl";
            this.txtProxyUrl.Size = new Size(523, 30);
            this.txtProxyUrl.TabIndex = 13;
            this.txtProxyUrl.TextChanged += new System.EventHandler(this.TxtProxyUrl_TextChanged);

            // chkUseProxyServer
            this.chkUseProxyServer.AutoSize = true;
            this.chkUseProxyServer.Font = new Font("Verdana", 11F);
            this.chkUseProxyServer.Location = new Point(186, 78);
            this.chkUseProxyServer.Name = "chkUseProxyServer";
            this.chkUseProxyServer.Size = new Size(18, 17);
            this.chkUseProxyServer.TabIndex = 11;
            this.chkUseProxyServer.UseVisualStyleBackColor = true;
            this.chkUseProxyServer.CheckedChanged += new System.EventHandler(this.ChkUseProxyServer_CheckedChanged);

            // lblSyncUrlErrorStar
            this.lblSyncUrlErrorStar.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.lblSyncUrlErrorStar.Location = new Point(715, 31);
            this.lblSyncUrlErrorStar.Margin = new Padding(0);
            this.lblSyncUrlErrorStar.MinimumSize = new Size(20, 20);
            this.lblSyncUrlErrorStar.Name = "lblSyncUrlErrorStar";
            this.lblSyncUrlErrorStar.Size = new Size(31, 24);
            this.lblSyncUrlErrorStar.TabIndex = 7;
            this.lblSyncUrlErrorStar.Visible = false;

            // txtSyncUrl
            this.txtSyncUrl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.txtSyncUrl.Font = new Font("Verdana", 11F);
            this.txtSyncUrl.Location = new Point(186, 31);
            this.txtSyncUrl.Margin = new Padding(0);
            this.txtSyncUrl.Name = "txtSyncUrl";
            this.txtSyncUrl.Size = new Size(523, 30);
            this.txtSyncUrl.TabIndex = 6;
            this.txtSyncUrl.TextChanged += new System.EventHandler(this.TxtSyncUrl_TextChanged);

            // lblSyncUrl
            this.lblSyncUrl.AutoSize = true;
            this.lblSyncUrl.Font = new Font("Verdana", 11F);
            this.lblSyncUrl.Location = new Point(7, 34);
            this.lblSyncUrl.Name = "lblSyncUrl";
            this.lblSyncUrl.Size = new Size(228, 23);
            this.lblSyncUrl.TabIndex = 5;
            this.lblSyncUrl.Text = "Synchronization URL *";
            this.lblSyncUrl.TextAlign = ContentAlignment.TopRight;

            // btnSyncing
            this.btnSyncing.AutoSize = true;
            this.btnSyncing.Font = new Font("Verdana", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btnSyncing.Location = new Point(20, 94);
            this.btnSyncing.Name = "btnSyncing";
            this.btnSyncing.Size = new Size(287, 29);
            this.btnSyncing.TabIndex = 1;
            this.btnSyncing.TabStop = true;
            this.btnSyncing.Text = "Initialize Synced Mode";
            this.btnSyncing.UseVisualStyleBackColor = true;
            this.btnSyncing.CheckedChanged += new System.EventHandler(this.Mode_CheckedChanged);

            // btnStandalone
            this.btnStandalone.AutoSize = true;
            this.btnStandalone.Font = new Font("Verdana", 12F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.btnStandalone.Location = new Point(20, 25);
            this.btnStandalone.Name = "btnStandalone";
            this.btnStandalone.Size = new Size(332, 29);
            this.btnStandalone.TabIndex = 0;
            this.btnStandalone.TabStop = true;
            this.btnStandalone.Text = "Initialize Standalone Mode";
            this.btnStandalone.UseVisualStyleBackColor = true;
            this.btnStandalone.CheckedChanged += new System.EventHandler(this.Mode_CheckedChanged);

            // ModeSelectionView
            this.AutoScaleDimensions = new SizeF(13F, 25F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tblMain);
            this.Font = new Font("Verdana", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new Padding(5, 4, 5, 4);
            this.Name = "ModeSelectionView";
            this.Size = new Size(1185, 766);
            this.tblMain.ResumeLayout(false);
            this.pnlFooter.ResumeLayout(false);
            this.pnlFooter.PerformLayout();
            this.pnlHeader.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbGaltetecLogo)).EndInit();
            this.tblCenter.ResumeLayout(false);
            this.pnlCenter.ResumeLayout(false);
            this.grpSelectMode.ResumeLayout(false);
            this.grpSelectMode.PerformLayout();
            this.grpSyncControls.ResumeLayout(false);
            this.grpSyncControls.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
