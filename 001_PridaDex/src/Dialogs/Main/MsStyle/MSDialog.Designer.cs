using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace PridaDex.Dialogs.Main.MsStyle
{
    partial class MSDialog
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel MainTable;
        private BorderPanel TopMessagePanel;
        private System.Windows.Forms.PictureBox ErrorImage;
        private System.Windows.Forms.Label TopMessage;
        private System.Windows.Forms.RichTextBox ErrorMessage;
        private System.Windows.Forms.CheckBox Restart;
        private System.Windows.Forms.Panel InformationTextPanel;
        private System.Windows.Forms.Label ErrorReportInfo;
        private System.Windows.Forms.Label ErrorReportInfoTitle;
        private System.Windows.Forms.Panel ErrorReportPanel;
        private System.Windows.Forms.LinkLabel ErrorDetailsLink;
        private System.Windows.Forms.Label ErrorDetailsLinkTitle;
        private System.Windows.Forms.Panel ReproduceTextPanel;
        private System.Windows.Forms.TextBox Reproduce;
        private System.Windows.Forms.Label ReproduceTitle;
        private System.Windows.Forms.Panel EmailAddressPanel;
        private System.Windows.Forms.TextBox Email;
        private System.Windows.Forms.Label EmailTitle;
        private System.Windows.Forms.Panel ButtonsPanel;
        private System.Windows.Forms.Button DontSend;
        private System.Windows.Forms.Button SendErrorReport;
        private System.Windows.Forms.Button Help;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MSDialog));
            this.MainTable = new System.Windows.Forms.TableLayoutPanel();
            this.TopMessagePanel = new BorderPanel();
            this.ErrorImage = new System.Windows.Forms.PictureBox();
            this.TopMessage = new System.Windows.Forms.Label();
            this.ErrorMessage = new System.Windows.Forms.RichTextBox();
            this.Restart = new System.Windows.Forms.CheckBox();
            this.InformationTextPanel = new System.Windows.Forms.Panel();
            this.ErrorReportInfo = new System.Windows.Forms.Label();
            this.ErrorReportInfoTitle = new System.Windows.Forms.Label();
            this.ErrorReportPanel = new System.Windows.Forms.Panel();
            this.ErrorDetailsLink = new System.Windows.Forms.LinkLabel();
            this.ErrorDetailsLinkTitle = new System.Windows.Forms.Label();
            this.ReproduceTextPanel = new System.Windows.Forms.Panel();
            this.Reproduce = new System.Windows.Forms.TextBox();
            this.ReproduceTitle = new System.Windows.Forms.Label();
            this.EmailAddressPanel = new System.Windows.Forms.Panel();
            this.Email = new System.Windows.Forms.TextBox();
            this.EmailTitle = new System.Windows.Forms.Label();
            this.ButtonsPanel = new System.Windows.Forms.Panel();
            this.DontSend = new System.Windows.Forms.Button();
            this.SendErrorReport = new System.Windows.Forms.Button();
            this.Help = new System.Windows.Forms.Button();
            this.MainTable.SuspendLayout();
            this.TopMessagePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ErrorImage)).BeginInit();
            this.InformationTextPanel.SuspendLayout();
            this.ErrorReportPanel.SuspendLayout();
            this.ReproduceTextPanel.SuspendLayout();
            this.EmailAddressPanel.SuspendLayout();
            this.ButtonsPanel.SuspendLayout();
            this.SuspendLayout();
            resources.ApplyResources(this.MainTable, RunTimeResource.MT);
            this.MainTable.Controls.Add(this.TopMessagePanel, 0, 0);
            this.MainTable.Controls.Add(this.ErrorMessage, 0, 1);
            this.MainTable.Controls.Add(this.Restart, 0, 2);
            this.MainTable.Controls.Add(this.InformationTextPanel, 0, 3);
            this.MainTable.Controls.Add(this.ErrorReportPanel, 0, 4);
            this.MainTable.Controls.Add(this.ReproduceTextPanel, 0, 5);
            this.MainTable.Controls.Add(this.EmailAddressPanel, 0, 6);
            this.MainTable.Controls.Add(this.ButtonsPanel, 0, 7);
            this.MainTable.Name = RunTimeResource.MT;
            this.TopMessagePanel.BackColor = System.Drawing.Color.White;
            this.TopMessagePanel.BorderColor = System.Drawing.Color.Black;
            this.TopMessagePanel.Controls.Add(this.ErrorImage);
            this.TopMessagePanel.Controls.Add(this.TopMessage);
            resources.ApplyResources(this.TopMessagePanel, RunTimeResource.TMP);
            this.TopMessagePanel.Name = RunTimeResource.TMP;
            this.ErrorImage.Image = PridaDex.Properties.Resources.Error;
            resources.ApplyResources(this.ErrorImage, RunTimeResource.EI);
            this.ErrorImage.Name = RunTimeResource.EI;
            this.ErrorImage.TabStop = false;
            resources.ApplyResources(this.TopMessage, RunTimeResource.TM1);
            this.TopMessage.BackColor = System.Drawing.Color.White;
            this.TopMessage.Name = RunTimeResource.TM1;
            resources.ApplyResources(this.ErrorMessage, RunTimeResource.EM);
            this.ErrorMessage.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ErrorMessage.Name = RunTimeResource.EM;
            this.ErrorMessage.ReadOnly = true;
            this.ErrorMessage.TabStop = false;
            this.ErrorMessage.ContentsResized += new System.Windows.Forms.ContentsResizedEventHandler(this.errorMessage_ContentsResized);
            resources.ApplyResources(this.Restart, RunTimeResource.RESTART);
            this.Restart.Name = RunTimeResource.RESTART;
            this.Restart.UseVisualStyleBackColor = true;
            this.InformationTextPanel.Controls.Add(this.ErrorReportInfo);
            this.InformationTextPanel.Controls.Add(this.ErrorReportInfoTitle);
            resources.ApplyResources(this.InformationTextPanel, RunTimeResource.ITP);
            this.InformationTextPanel.Name = RunTimeResource.ITP;
            resources.ApplyResources(this.ErrorReportInfo, RunTimeResource.ERI);
            this.ErrorReportInfo.Name = RunTimeResource.ERI;
            resources.ApplyResources(this.ErrorReportInfoTitle, RunTimeResource.ERIT);
            this.ErrorReportInfoTitle.Name = RunTimeResource.ERIT;
            this.ErrorReportPanel.Controls.Add(this.ErrorDetailsLink);
            this.ErrorReportPanel.Controls.Add(this.ErrorDetailsLinkTitle);
            resources.ApplyResources(this.ErrorReportPanel, RunTimeResource.ERP1);
            this.ErrorReportPanel.Name = RunTimeResource.ERP1;
            resources.ApplyResources(this.ErrorDetailsLink, RunTimeResource.EDL);
            this.ErrorDetailsLink.Name = RunTimeResource.EDL;
            this.ErrorDetailsLink.TabStop = true;
            this.ErrorDetailsLink.VisitedLinkColor = System.Drawing.Color.Blue;
            this.ErrorDetailsLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.errorDetailsLink_LinkClicked);
            resources.ApplyResources(this.ErrorDetailsLinkTitle, RunTimeResource.EDLT);
            this.ErrorDetailsLinkTitle.Name = RunTimeResource.EDLT;
            this.ErrorDetailsLinkTitle.TabStop = true;
            this.ReproduceTextPanel.Controls.Add(this.Reproduce);
            this.ReproduceTextPanel.Controls.Add(this.ReproduceTitle);
            resources.ApplyResources(this.ReproduceTextPanel, RunTimeResource.RTP);
            this.ReproduceTextPanel.Name = RunTimeResource.RTP;
            resources.ApplyResources(this.Reproduce, RunTimeResource.REPRODUCE);
            this.Reproduce.Name = RunTimeResource.REPRODUCE;
            resources.ApplyResources(this.ReproduceTitle, RunTimeResource.RT);
            this.ReproduceTitle.Name = RunTimeResource.RT;
            this.EmailAddressPanel.Controls.Add(this.Email);
            this.EmailAddressPanel.Controls.Add(this.EmailTitle);
            resources.ApplyResources(this.EmailAddressPanel, RunTimeResource.EAP);
            this.EmailAddressPanel.Name = RunTimeResource.EAP;
            resources.ApplyResources(this.Email, RunTimeResource.EMAIL);
            this.Email.Name = RunTimeResource.EMAIL;
            resources.ApplyResources(this.EmailTitle, RunTimeResource.ET1);
            this.EmailTitle.Name = RunTimeResource.ET1;
            this.ButtonsPanel.Controls.Add(this.DontSend);
            this.ButtonsPanel.Controls.Add(this.SendErrorReport);
            this.ButtonsPanel.Controls.Add(this.Help);
            resources.ApplyResources(this.ButtonsPanel, RunTimeResource.BTNP);
            this.ButtonsPanel.Name = RunTimeResource.BTNP;
            resources.ApplyResources(this.DontSend, RunTimeResource.DS);
            this.DontSend.Name = RunTimeResource.DS;
            this.DontSend.UseVisualStyleBackColor = true;
            this.DontSend.Click += new System.EventHandler(this.dontSend_Click);
            resources.ApplyResources(this.SendErrorReport, RunTimeResource.SERPT);
            this.SendErrorReport.Name = RunTimeResource.SERPT;
            this.SendErrorReport.UseVisualStyleBackColor = true;
            this.SendErrorReport.Click += new System.EventHandler(this.sendErrorReport_Click);
            resources.ApplyResources(this.Help, RunTimeResource.HELP);
            this.Help.Name = RunTimeResource.HELP;
            this.Help.UseVisualStyleBackColor = true;
            this.Help.Click += new System.EventHandler(this.help_Click);
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.MainTable);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = RunTimeResource.MSD;
            this.Load += new System.EventHandler(this.exceptionDialogSimple_Load);
            this.MainTable.ResumeLayout(false);
            this.TopMessagePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ErrorImage)).EndInit();
            this.InformationTextPanel.ResumeLayout(false);
            this.ErrorReportPanel.ResumeLayout(false);
            this.ErrorReportPanel.PerformLayout();
            this.ReproduceTextPanel.ResumeLayout(false);
            this.ReproduceTextPanel.PerformLayout();
            this.EmailAddressPanel.ResumeLayout(false);
            this.EmailAddressPanel.PerformLayout();
            this.ButtonsPanel.ResumeLayout(false);
            this.ButtonsPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
