/*
 * Asks for reproduction steps in a small form. The three-argument constructor sets the caption,
 * the label and the button text, and ReproduceText returns what was typed. OK simply closes the
 * form, and Escape closes it with DialogResult.Cancel.
 */
using System;
using System.Windows.Forms;

namespace PridaDex {
    public partial class RequestDialog : Form
    {      
        public RequestDialog()
        {
            InitializeComponent();
        }

        public RequestDialog(string ReproduceCaption, string ReproduceText, string OKText)
        {
            InitializeComponent();
            this.Text = ReproduceCaption;
            lblReproduce.Text = ReproduceText;
            OK.Text = OKText;
        }

        public string ReproduceText
        {
            get
            {
                return txtReproduce.Text;
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            Close();
        }
       
        /// <summary>
        /// Escape is handled here before any control sees it; every other key goes to the base
        /// handling.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            Keys key = keyData;

            switch (key)
            {
                case Keys.Escape:
                    this.DialogResult = DialogResult.Cancel;
                    this.Close();
                    return true;
            }

            return base.ProcessDialogKey(keyData);
        }
    }
}
