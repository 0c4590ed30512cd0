namespace Dorvinex
{
    partial class EULAViewer
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.RichTextBox _EULATxt;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this._EULATxt = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // _EULATxt
            // 
            this._EULATxt.BackColor = System.Drawing.SystemColors.Window;
            this._EULATxt.Dock = System.Windows.Forms.DockStyle.Fill;
            this._EULATxt.Location = new System.Drawing.Point(1, 1);
            this._EULATxt.Name = "_EULATxt";
            this._EULATxt.ReadOnly = true;
            this._EULATxt.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this._EULATxt.Size = new System.Drawing.Size(458, 604);
            this._EULATxt.TabIndex = 0;
            this._EULATxt.TabStop = false;
            this._EULATxt.Text = "";
            // 
            // EULAViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(460, 606);
            this.Controls.Add(this._EULATxt);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(468, 640);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(468, 640);
            this.Name = "EULAViewer";
            this.Padding = new System.Windows.Forms.Padding(1);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "End User License Agreement";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
