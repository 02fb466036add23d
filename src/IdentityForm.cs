using System;
using System.Windows.Forms;

namespace ADFUtil
{
    /// <summary>
    /// Shows one text, such as an encrypted identity, in a read-only box from which it can be
    /// selected and copied. The caption is the window's title.
    /// </summary>
    public class IdentityForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TextBox textBoxIdentity;
        private System.Windows.Forms.Button buttonClose;

        public IdentityForm(string text, string caption)
        {
            InitializeComponent();
            // Set after InitializeComponent, which sets no start position, so the window opens
            // centred on the screen.
            StartPosition = FormStartPosition.CenterScreen;
            this.Text = caption;
            this.textBoxIdentity.Text = text;
        }

        /// <summary>
        /// Enter runs this too, because the button is the form's AcceptButton.
        /// </summary>
        private void buttonClose_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void InitializeComponent()
        {
            this.textBoxIdentity = new System.Windows.Forms.TextBox();
            this.buttonClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBoxIdentity
            // 
            this.textBoxIdentity.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.textBoxIdentity.Location = new System.Drawing.Point(12, 12);
            this.textBoxIdentity.Multiline = true;
            this.textBoxIdentity.Name = "textBoxIdentity";
            this.textBoxIdentity.ReadOnly = true;
            this.textBoxIdentity.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxIdentity.Size = new System.Drawing.Size(456, 110);
            this.textBoxIdentity.TabIndex = 0;
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.buttonClose.Location = new System.Drawing.Point(393, 130);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // IdentityForm
            // 
            this.AcceptButton = this.buttonClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(480, 165);
            this.Controls.Add(this.textBoxIdentity);
            this.Controls.Add(this.buttonClose);
            this.Name = "IdentityForm";
            this.ShowIcon = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
