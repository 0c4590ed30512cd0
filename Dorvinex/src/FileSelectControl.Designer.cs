namespace Dorvinex
{
    partial class FileSelectControl
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox _FileLocationTxt;
        private System.Windows.Forms.Button _SelectFileBtn;
        private System.Windows.Forms.OpenFileDialog _SelectFileDialog;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this._FileLocationTxt = new System.Windows.Forms.TextBox();
            this._SelectFileBtn = new System.Windows.Forms.Button();
            this._SelectFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();
            // 
            // _FileLocationTxt
            // 
            this._FileLocationTxt.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._FileLocationTxt.Location = new System.Drawing.Point(0, 0);
            this._FileLocationTxt.Name = "_FileLocationTxt";
            this._FileLocationTxt.ReadOnly = true;
            this._FileLocationTxt.Size = new System.Drawing.Size(172, 20);
            this._FileLocationTxt.TabIndex = 0;
            // 
            // _SelectFileBtn
            // 
            this._SelectFileBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._SelectFileBtn.Font = new System.Drawing.Font("Arial Black", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._SelectFileBtn.Location = new System.Drawing.Point(172, 0);
            this._SelectFileBtn.Name = "_SelectFileBtn";
            this._SelectFileBtn.Size = new System.Drawing.Size(27, 20);
            this._SelectFileBtn.TabIndex = 1;
            this._SelectFileBtn.Text = "...";
            this._SelectFileBtn.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this._SelectFileBtn.UseVisualStyleBackColor = true;
            this._SelectFileBtn.Click += new System.EventHandler(this.SelectFileBtn_Click);
            // 
            // _SelectFileDialog
            // 
            this._SelectFileDialog.AddExtension = false;
            this._SelectFileDialog.Title = "Select File";
            // 
            // FileSelectControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._SelectFileBtn);
            this.Controls.Add(this._FileLocationTxt);
            this.MaximumSize = new System.Drawing.Size(2000, 22);
            this.MinimumSize = new System.Drawing.Size(27, 22);
            this.Name = "FileSelectControl";
            this.Size = new System.Drawing.Size(200, 22);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
