/*
 * Shows a full-area screen with a logo, an instance label and a message, plus one button that sets
 * the thread principal from SilhouetteIdentity.Current and asks the Shell to return to the
 * previous view. The constructor fills the labels from resources after InitializeComponent has
 * built the nested panel, table and controls.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Silhouette.Connect.Properties;
using Silhouette.Connect.Authentication;
using Silhouette.Connect.UI.Components;

namespace Silhouette.Connect.UI.Views
{
    public class ApplicationHideView : ShellView, IResizeableShellView
    {
        public ApplicationHideView(string instanceIdentification)
        {
            InitializeComponent();
            // A null identification falls back to the resource default, but an empty string is
            // kept and shows a blank label.
            this.lblInstanceIdentification.Text = instanceIdentification ?? Resources.DefaultSystemIdentification;
            this.lblPatternHidingText.Text = Resources.ApplicationHideView_HideMessage;
            this.btnClose.Text = Resources.ApplicationHideView_Unhide;

            // Enter and Escape both trigger btnClose, so either key leaves the view exactly as a
            // click does.
            this.AcceptButton = this.btnClose;
            this.CancelButton = this.btnClose;
        }

        #region IResizeableShellView implementation

        /// <summary>
        /// Returns the whole area it is offered, so the view always fills the space the shell gives
        /// it.
        /// </summary>
        public Size CalculateDesiredSize(Size maxClientArea) => maxClientArea;

        #endregion

        #region Event Handling

        private void BtnClose_Click(object sender, EventArgs e)
        {
            // The principal is assigned before the view change, so it is already in place on this
            // thread when MoveToPreviousView runs.
            System.Threading.Thread.CurrentPrincipal = SilhouetteIdentity.Current;
            Shell.MoveToPreviousView(true);
        }

        #endregion

        #region Component Designer generated code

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

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlSystemUsageInfo = new Silhouette.Connect.UI.Components.NinePatchPanel();
            this.tlpSystemUsageInfo = new System.Windows.Forms.TableLayoutPanel();
            this.lblPatternHidingText = new System.Windows.Forms.Label();
            this.lblInstanceIdentification = new System.Windows.Forms.Label();
            this.btnClose = new Silhouette.Connect.UI.Components.NinePatchButton();
            this.pbLogo = new System.Windows.Forms.PictureBox();
            this.pnlMainLayout = new System.Windows.Forms.Panel();
            this.pnlSystemUsageInfo.SuspendLayout();
            this.tlpSystemUsageInfo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).BeginInit();
            this.pnlMainLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlSystemUsageInfo
            // 
            this.pnlSystemUsageInfo.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pnlSystemUsageInfo.BackColor = System.Drawing.Color.Transparent;
            this.pnlSystemUsageInfo.Controls.Add(this.tlpSystemUsageInfo);
            this.pnlSystemUsageInfo.Location = new System.Drawing.Point(40, 130);
            this.pnlSystemUsageInfo.Margin = new System.Windows.Forms.Padding(0);
            this.pnlSystemUsageInfo.Name = "pnlSystemUsageInfo";
            this.pnlSystemUsageInfo.Size = new System.Drawing.Size(900, 520);
            this.pnlSystemUsageInfo.Style = Silhouette.Connect.UI.Components.PanelStyle.Rounded;
            this.pnlSystemUsageInfo.TabIndex = 21;
            // 
            // tlpSystemUsageInfo
            // 
            this.tlpSystemUsageInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tlpSystemUsageInfo.ColumnCount = 1;
            this.tlpSystemUsageInfo.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpSystemUsageInfo.Controls.Add(this.lblPatternHidingText, 0, 2);
            this.tlpSystemUsageInfo.Controls.Add(this.lblInstanceIdentification, 0, 1);
            this.tlpSystemUsageInfo.Controls.Add(this.btnClose, 0, 3);
            this.tlpSystemUsageInfo.Controls.Add(this.pbLogo, 0, 0);
            this.tlpSystemUsageInfo.Location = new System.Drawing.Point(0, 0);
            this.tlpSystemUsageInfo.Margin = new System.Windows.Forms.Padding(0);
            this.tlpSystemUsageInfo.Name = "tlpSystemUsageInfo";
            this.tlpSystemUsageInfo.Padding = new System.Windows.Forms.Padding(0, 0, 0, 10);
            this.tlpSystemUsageInfo.RowCount = 4;
            this.tlpSystemUsageInfo.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 200F));
            this.tlpSystemUsageInfo.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 55F));
            this.tlpSystemUsageInfo.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpSystemUsageInfo.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.tlpSystemUsageInfo.Size = new System.Drawing.Size(900, 481);
            this.tlpSystemUsageInfo.TabIndex = 19;
            // 
            // lblPatternHidingText
            // 
            this.lblPatternHidingText.AutoEllipsis = true;
            this.lblPatternHidingText.BackColor = System.Drawing.Color.Transparent;
            this.lblPatternHidingText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblPatternHidingText.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblPatternHidingText.Location = new System.Drawing.Point(5, 255);
            this.lblPatternHidingText.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblPatternHidingText.Name = "lblPatternHidingText";
            this.lblPatternHidingText.Size = new System.Drawing.Size(890, 116);
            this.lblPatternHidingText.TabIndex = 18;
            this.lblPatternHidingText.Text = "(lblPatternHidingText)";
            this.lblPatternHidingText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblInstanceIdentification
            // 
            this.lblInstanceIdentification.AutoEllipsis = true;
            this.lblInstanceIdentification.BackColor = System.Drawing.Color.Transparent;
            this.lblInstanceIdentification.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblInstanceIdentification.Font = new System.Drawing.Font("Verdana", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblInstanceIdentification.Location = new System.Drawing.Point(5, 200);
            this.lblInstanceIdentification.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.lblInstanceIdentification.Name = "lblInstanceIdentification";
            this.lblInstanceIdentification.Size = new System.Drawing.Size(890, 55);
            this.lblInstanceIdentification.TabIndex = 17;
            this.lblInstanceIdentification.Text = "(lblInstanceIdentification)";
            this.lblInstanceIdentification.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnClose.DisabledImage = null;
            this.btnClose.Font = new System.Drawing.Font("Verdana", 11F);
            this.btnClose.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnClose.Location = new System.Drawing.Point(410, 398);
            this.btnClose.Margin = new System.Windows.Forms.Padding(20);
            this.btnClose.Name = "btnClose";
            this.btnClose.Padding = new System.Windows.Forms.Padding(12);
            this.btnClose.PaddingImageTextSpacing = 8;
            this.btnClose.RepeatInterval = 128;
            this.btnClose.Selected = true;
            this.btnClose.Size = new System.Drawing.Size(80, 45);
            this.btnClose.Style = Silhouette.Connect.UI.Components.ButtonStyle.Blue;
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "(btnClose)";
            this.btnClose.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnClose.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.BtnClose_Click);
            // 
            // pbLogo
            // 
            this.pbLogo.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pbLogo.Image = global::Silhouette.Connect.Properties.Resources.SilhouetteConnect_Logo_with_long_tagline_2021;
            this.pbLogo.Location = new System.Drawing.Point(255, 35);
            this.pbLogo.Margin = new System.Windows.Forms.Padding(20);
            this.pbLogo.MaximumSize = new System.Drawing.Size(390, 130);
            this.pbLogo.Name = "pbLogo";
            this.pbLogo.Size = new System.Drawing.Size(390, 130);
            this.pbLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbLogo.TabIndex = 20;
            this.pbLogo.TabStop = false;
            // 
            // pnlMainLayout
            // 
            this.pnlMainLayout.Controls.Add(this.pnlSystemUsageInfo);
            this.pnlMainLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMainLayout.Location = new System.Drawing.Point(10, 10);
            this.pnlMainLayout.Name = "pnlMainLayout";
            this.pnlMainLayout.Size = new System.Drawing.Size(980, 780);
            this.pnlMainLayout.TabIndex = 22;
            // 
            // ApplicationHideView
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pnlMainLayout);
            this.Name = "ApplicationHideView";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.Size = new System.Drawing.Size(1000, 800);
            this.pnlSystemUsageInfo.ResumeLayout(false);
            this.tlpSystemUsageInfo.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbLogo)).EndInit();
            this.pnlMainLayout.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components;
        private NinePatchPanel pnlSystemUsageInfo;
        private System.Windows.Forms.TableLayoutPanel tlpSystemUsageInfo;
        private System.Windows.Forms.Label lblPatternHidingText;
        private System.Windows.Forms.Label lblInstanceIdentification;
        private NinePatchButton btnClose;
        private System.Windows.Forms.PictureBox pbLogo;
        private System.Windows.Forms.Panel pnlMainLayout;
    }
}
