namespace Dorvinex
{
    partial class ContactDorvinexForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel _ContactDorvinexPnl;
        internal System.Windows.Forms.Button _SendBtn;
        private System.Windows.Forms.Button _BrowseBtn;
        private System.Windows.Forms.TextBox _FileTxt;
        private System.Windows.Forms.RichTextBox _MessageRTB;
        private System.Windows.Forms.ComboBox _RespondCB;
        private System.Windows.Forms.ComboBox _ReasonCB;
        private System.Windows.Forms.TextBox _EmailTxt;
        private System.Windows.Forms.MaskedTextBox _TelephoneMsk;
        private System.Windows.Forms.Label _FileLbl;
        private System.Windows.Forms.TextBox _CompanyNameTxt;
        internal System.Windows.Forms.TextBox _NameTxt;
        private System.Windows.Forms.OpenFileDialog _SelectFileDialog;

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
            this._ContactDorvinexPnl = new System.Windows.Forms.Panel();
            this._SendBtn = new System.Windows.Forms.Button();
            this._BrowseBtn = new System.Windows.Forms.Button();
            this._FileTxt = new System.Windows.Forms.TextBox();
            this._MessageRTB = new System.Windows.Forms.RichTextBox();
            this._RespondCB = new System.Windows.Forms.ComboBox();
            this._ReasonCB = new System.Windows.Forms.ComboBox();
            this._EmailTxt = new System.Windows.Forms.TextBox();
            this._TelephoneMsk = new System.Windows.Forms.MaskedTextBox();
            this._FileLbl = new System.Windows.Forms.Label();
            this._CompanyNameTxt = new System.Windows.Forms.TextBox();
            this._SelectFileDialog = new System.Windows.Forms.OpenFileDialog();
            this._NameTxt = new System.Windows.Forms.TextBox();
            System.Windows.Forms.Label feedbackLbl = new System.Windows.Forms.Label();
            System.Windows.Forms.Label respondLbl = new System.Windows.Forms.Label();
            System.Windows.Forms.Label typeLbl = new System.Windows.Forms.Label();
            System.Windows.Forms.Label telephoneLbl = new System.Windows.Forms.Label();
            System.Windows.Forms.Label emailLbl = new System.Windows.Forms.Label();
            System.Windows.Forms.Label companyNameLbl = new System.Windows.Forms.Label();
            System.Windows.Forms.Label nameLbl = new System.Windows.Forms.Label();
            this._ContactDorvinexPnl.SuspendLayout();
            this.SuspendLayout();
            // 
            // _ContactDorvinexPnl
            // 
            this._ContactDorvinexPnl.Controls.Add(this._SendBtn);
            this._ContactDorvinexPnl.Controls.Add(this._BrowseBtn);
            this._ContactDorvinexPnl.Controls.Add(this._FileTxt);
            this._ContactDorvinexPnl.Controls.Add(this._MessageRTB);
            this._ContactDorvinexPnl.Controls.Add(this._RespondCB);
            this._ContactDorvinexPnl.Controls.Add(this._ReasonCB);
            this._ContactDorvinexPnl.Controls.Add(this._EmailTxt);
            this._ContactDorvinexPnl.Controls.Add(this._TelephoneMsk);
            this._ContactDorvinexPnl.Controls.Add(this._FileLbl);
            this._ContactDorvinexPnl.Controls.Add(feedbackLbl);
            this._ContactDorvinexPnl.Controls.Add(respondLbl);
            this._ContactDorvinexPnl.Controls.Add(typeLbl);
            this._ContactDorvinexPnl.Controls.Add(this._CompanyNameTxt);
            this._ContactDorvinexPnl.Controls.Add(this._NameTxt);
            this._ContactDorvinexPnl.Controls.Add(telephoneLbl);
            this._ContactDorvinexPnl.Controls.Add(emailLbl);
            this._ContactDorvinexPnl.Controls.Add(companyNameLbl);
            this._ContactDorvinexPnl.Controls.Add(nameLbl);
            this._ContactDorvinexPnl.Dock = System.Windows.Forms.DockStyle.Fill;
            this._ContactDorvinexPnl.Location = new System.Drawing.Point(0, 0);
            this._ContactDorvinexPnl.Name = "_ContactDorvinexPnl";
            this._ContactDorvinexPnl.Size = new System.Drawing.Size(417, 434);
            this._ContactDorvinexPnl.TabIndex = 0;
            // 
            // _SendBtn
            // 
            this._SendBtn.Location = new System.Drawing.Point(172, 395);
            this._SendBtn.Name = "_SendBtn";
            this._SendBtn.Size = new System.Drawing.Size(75, 23);
            this._SendBtn.TabIndex = 7;
            this._SendBtn.Text = "Send";
            this._SendBtn.UseVisualStyleBackColor = true;
            this._SendBtn.Click += new System.EventHandler(this.SendBtn_Click);
            // 
            // _BrowseBtn
            // 
            this._BrowseBtn.Location = new System.Drawing.Point(19, 357);
            this._BrowseBtn.Name = "_BrowseBtn";
            this._BrowseBtn.Size = new System.Drawing.Size(70, 23);
            this._BrowseBtn.TabIndex = 37;
            this._BrowseBtn.Text = "Browse";
            this._BrowseBtn.UseVisualStyleBackColor = true;
            this._BrowseBtn.Click += new System.EventHandler(this.SelectFile);
            // 
            // _FileTxt
            // 
            this._FileTxt.Location = new System.Drawing.Point(91, 359);
            this._FileTxt.Name = "_FileTxt";
            this._FileTxt.ReadOnly = true;
            this._FileTxt.Size = new System.Drawing.Size(306, 20);
            this._FileTxt.TabIndex = 36;
            // 
            // _MessageRTB
            // 
            this._MessageRTB.Location = new System.Drawing.Point(19, 197);
            this._MessageRTB.Name = "_MessageRTB";
            this._MessageRTB.Size = new System.Drawing.Size(378, 132);
            this._MessageRTB.TabIndex = 6;
            this._MessageRTB.Text = "";
            // 
            // _RespondCB
            // 
            this._RespondCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._RespondCB.FormattingEnabled = true;
            this._RespondCB.Items.AddRange(new object[] {
            "No response necessary",
            "Email",
            "Telephone (Morning is best)",
            "Telephone (Mid-day is best)",
            "Telephone (Evening is best)"});
            this._RespondCB.Location = new System.Drawing.Point(217, 143);
            this._RespondCB.Name = "_RespondCB";
            this._RespondCB.Size = new System.Drawing.Size(180, 21);
            this._RespondCB.TabIndex = 5;
            // 
            // _ReasonCB
            // 
            this._ReasonCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._ReasonCB.FormattingEnabled = true;
            this._ReasonCB.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this._ReasonCB.Items.AddRange(new object[] {
            "Give Feedback",
            "Report Bug",
            "Request Feature",
            "Ask Sales Question",
            "Other"});
            this._ReasonCB.Location = new System.Drawing.Point(19, 143);
            this._ReasonCB.Name = "_ReasonCB";
            this._ReasonCB.Size = new System.Drawing.Size(180, 21);
            this._ReasonCB.TabIndex = 4;
            // 
            // _EmailTxt
            // 
            this._EmailTxt.Location = new System.Drawing.Point(19, 89);
            this._EmailTxt.Name = "_EmailTxt";
            this._EmailTxt.Size = new System.Drawing.Size(180, 20);
            this._EmailTxt.TabIndex = 2;
            // 
            // _TelephoneMsk
            // 
            this._TelephoneMsk.Location = new System.Drawing.Point(217, 89);
            this._TelephoneMsk.Mask = "(999) 000-0000";
            this._TelephoneMsk.Name = "_TelephoneMsk";
            this._TelephoneMsk.Size = new System.Drawing.Size(180, 20);
            this._TelephoneMsk.TabIndex = 3;
            // 
            // _FileLbl
            // 
            this._FileLbl.AutoSize = true;
            this._FileLbl.Location = new System.Drawing.Point(19, 341);
            this._FileLbl.Name = "_FileLbl";
            this._FileLbl.Size = new System.Drawing.Size(244, 13);
            this._FileLbl.TabIndex = 35;
            this._FileLbl.Text = "Send the following file (file size can be up to 8 MB)";
            // 
            // FeedbackLbl
            // 
            feedbackLbl.AutoSize = true;
            feedbackLbl.Location = new System.Drawing.Point(19, 179);
            feedbackLbl.Name = "FeedbackLbl";
            feedbackLbl.Size = new System.Drawing.Size(97, 13);
            feedbackLbl.TabIndex = 34;
            feedbackLbl.Text = "Message (required)";
            // 
            // RespondLbl
            // 
            respondLbl.AutoSize = true;
            respondLbl.Location = new System.Drawing.Point(217, 125);
            respondLbl.Name = "RespondLbl";
            respondLbl.Size = new System.Drawing.Size(103, 13);
            respondLbl.TabIndex = 33;
            respondLbl.Text = "Please Respond Via";
            // 
            // TypeLbl
            // 
            typeLbl.AutoSize = true;
            typeLbl.Location = new System.Drawing.Point(19, 125);
            typeLbl.Name = "TypeLbl";
            typeLbl.Size = new System.Drawing.Size(44, 13);
            typeLbl.TabIndex = 30;
            typeLbl.Text = "Reason";
            // 
            // _CompanyNameTxt
            // 
            this._CompanyNameTxt.Location = new System.Drawing.Point(217, 35);
            this._CompanyNameTxt.Name = "_CompanyNameTxt";
            this._CompanyNameTxt.Size = new System.Drawing.Size(180, 20);
            this._CompanyNameTxt.TabIndex = 1;
            // 
            // _NameTxt
            // 
            this._NameTxt.Location = new System.Drawing.Point(19, 35);
            this._NameTxt.Name = "_NameTxt";
            this._NameTxt.Size = new System.Drawing.Size(180, 20);
            this._NameTxt.TabIndex = 0;
            // 
            // Telephone
            // 
            telephoneLbl.AutoSize = true;
            telephoneLbl.Location = new System.Drawing.Point(217, 71);
            telephoneLbl.Name = "Telephone";
            telephoneLbl.Size = new System.Drawing.Size(98, 13);
            telephoneLbl.TabIndex = 27;
            telephoneLbl.Text = "Telephone Number";
            // 
            // EmailLbl
            // 
            emailLbl.AutoSize = true;
            emailLbl.Location = new System.Drawing.Point(19, 71);
            emailLbl.Name = "EmailLbl";
            emailLbl.Size = new System.Drawing.Size(73, 13);
            emailLbl.TabIndex = 25;
            emailLbl.Text = "Email Address";
            // 
            // CompanyNameLbl
            // 
            companyNameLbl.AutoSize = true;
            companyNameLbl.Location = new System.Drawing.Point(217, 17);
            companyNameLbl.Name = "CompanyNameLbl";
            companyNameLbl.Size = new System.Drawing.Size(82, 13);
            companyNameLbl.TabIndex = 23;
            companyNameLbl.Text = "Company Name";
            // 
            // NameLbl
            // 
            nameLbl.AutoSize = true;
            nameLbl.Location = new System.Drawing.Point(19, 17);
            nameLbl.Name = "NameLbl";
            nameLbl.Size = new System.Drawing.Size(82, 13);
            nameLbl.TabIndex = 21;
            nameLbl.Text = "Name (required)";
            // 
            // ContactDorvinexForm
            // 
            this.AcceptButton = this._SendBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(417, 434);
            this.Controls.Add(this._ContactDorvinexPnl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ContactDorvinexForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Contact Dorvinex";
            this.Shown += new System.EventHandler(this.ContactDorvinexForm_Shown);
            this._ContactDorvinexPnl.ResumeLayout(false);
            this._ContactDorvinexPnl.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
