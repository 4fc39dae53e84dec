/*
 * Shows a small, fixed-text wait window while information is gathered; the designer code builds
 * its two labels, and Dispose releases the designer's component container before the base form
 * cleanup.
 */
using System.Windows.Forms;

namespace PridaDex
{
  public class SplashForm : Form
  {
    private System.ComponentModel.IContainer components;

    public SplashForm()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Forms Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // label1
      // 
      this.label1.Font = new System.Drawing.Font("Times New Roman", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label1.Location = new System.Drawing.Point(28, 22);
      this.label1.MaximumSize = new System.Drawing.Size(0, 60);
      this.label1.MinimumSize = new System.Drawing.Size(0, 60);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(0, 60);
      this.label1.TabIndex = 0;
      this.label1.Text = "NorteRen is gathering the information it needs. This could take a few minutes. " +
    "Please wait.";
      // 
      // label2
      // 
      this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label2.Location = new System.Drawing.Point(28, 9);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(206, 69);
      this.label2.TabIndex = 2;
      this.label2.Text = "NorteRen is gathering the information it needs. This could take a few seconds.";
      this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // SplashForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(284, 97);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label1);
      this.Name = "SplashForm";
      this.Text = "SplashForm";
      this.ResumeLayout(false);
    }

    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
        #endregion
  }
}
