using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace PridaDex
{
    partial class RequestDialog
    {
        
        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.TextBox txtReproduce;
        public System.Windows.Forms.Label lblReproduce;

        //Form overrides dispose to clean up the component list.
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //Required by the Windows Form Designer
        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        private System.Windows.Forms.Button OK;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RequestDialog));
            this.OK = new System.Windows.Forms.Button();
            this.txtReproduce = new System.Windows.Forms.TextBox();
            this.lblReproduce = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            resources.ApplyResources(this.OK, RunTimeResource.OK);
            this.OK.Name = RunTimeResource.OK;
            this.OK.UseVisualStyleBackColor = true;
            this.OK.Click += new System.EventHandler(this.btnOK_Click);
            resources.ApplyResources(this.txtReproduce, RunTimeResource.tR);
            this.txtReproduce.Name = RunTimeResource.tR;
            resources.ApplyResources(this.lblReproduce, RunTimeResource.lR);
            this.lblReproduce.Name = RunTimeResource.lR;
            resources.ApplyResources(this.tableLayoutPanel1, RunTimeResource.tLP);
            this.tableLayoutPanel1.Controls.Add(this.lblReproduce, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.OK, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.txtReproduce, 0, 1);
            this.tableLayoutPanel1.Name = RunTimeResource.tLP;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = RunTimeResource.RD;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
