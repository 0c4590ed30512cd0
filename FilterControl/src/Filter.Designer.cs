using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace FilterControl
{
    partial class Filter
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button AddFilterBtn;
        private System.Windows.Forms.Button RemoveFilterBtn;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        internal ComboBox FieldCB;
        internal ComboBox ConstraintCB;
        internal DateTimePicker ValueDT;
        internal TextBox ValueTxt;
        internal ComboBox ValueCB;
        public NumericUpDown ValueUD;
        internal Dorvinex.DecimalInputBox ValueDec;
        private ToolTip toolTip;

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.FieldCB = new System.Windows.Forms.ComboBox();
            this.ConstraintCB = new System.Windows.Forms.ComboBox();
            this.ValueTxt = new System.Windows.Forms.TextBox();
            this.ValueCB = new System.Windows.Forms.ComboBox();
            this.ValueDT = new System.Windows.Forms.DateTimePicker();
            this.AddFilterBtn = new System.Windows.Forms.Button();
            this.RemoveFilterBtn = new System.Windows.Forms.Button();
            this.ValueUD = new System.Windows.Forms.NumericUpDown();
            this.ValueDec = new Dorvinex.DecimalInputBox();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.ValueUD)).BeginInit();
            this.SuspendLayout();
            // 
            // FieldCB
            // 
            this.FieldCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.FieldCB.FormattingEnabled = true;
            this.FieldCB.Location = new System.Drawing.Point(3, 3);
            this.FieldCB.MaxDropDownItems = 12;
            this.FieldCB.Name = "FieldCB";
            this.FieldCB.Size = new System.Drawing.Size(200, 21);
            this.FieldCB.TabIndex = 0;
            this.FieldCB.SelectionChangeCommitted += new System.EventHandler(this.FieldCB_SelectionChangeCommitted);
            this.FieldCB.SelectedIndexChanged += new System.EventHandler(this.FieldCB_SelectedIndexChanged);
            // 
            // ConstraintCB
            // 
            this.ConstraintCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ConstraintCB.FormattingEnabled = true;
            this.ConstraintCB.Location = new System.Drawing.Point(209, 3);
            this.ConstraintCB.Name = "ConstraintCB";
            this.ConstraintCB.Size = new System.Drawing.Size(200, 21);
            this.ConstraintCB.TabIndex = 1;
            this.ConstraintCB.SelectionChangeCommitted += new System.EventHandler(this.ConstraintCB_SelectionChangeCommitted);
            // 
            // ValueTxt
            // 
            this.ValueTxt.Location = new System.Drawing.Point(415, 4);
            this.ValueTxt.MaxLength = 50;
            this.ValueTxt.Name = "ValueTxt";
            this.ValueTxt.Size = new System.Drawing.Size(200, 20);
            this.ValueTxt.TabIndex = 2;
            this.ValueTxt.TextChanged += new System.EventHandler(this.ValueChanged);
            // 
            // ValueCB
            // 
            this.ValueCB.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ValueCB.FormattingEnabled = true;
            this.ValueCB.Location = new System.Drawing.Point(415, 3);
            this.ValueCB.Name = "ValueCB";
            this.ValueCB.Size = new System.Drawing.Size(200, 21);
            this.ValueCB.TabIndex = 3;
            this.ValueCB.SelectedValueChanged += new System.EventHandler(this.ValueChanged);
            // 
            // ValueDT
            // 
            this.ValueDT.CustomFormat = "MM/dd/yyyy HH:mm:ss";
            this.ValueDT.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.ValueDT.Location = new System.Drawing.Point(415, 4);
            this.ValueDT.Name = "ValueDT";
            this.ValueDT.Size = new System.Drawing.Size(200, 20);
            this.ValueDT.TabIndex = 4;
            this.ValueDT.ValueChanged += new System.EventHandler(this.ValueChanged);
            // 
            // AddFilterBtn
            // 
            this.AddFilterBtn.Font = new System.Drawing.Font("SimHei", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.AddFilterBtn.Image = global::FilterControl.Properties.Resources.Plus;
            this.AddFilterBtn.Location = new System.Drawing.Point(621, 3);
            this.AddFilterBtn.Name = "AddFilterBtn";
            this.AddFilterBtn.Size = new System.Drawing.Size(21, 21);
            this.AddFilterBtn.TabIndex = 7;
            this.toolTip.SetToolTip(this.AddFilterBtn, "Add filter");
            this.AddFilterBtn.UseVisualStyleBackColor = true;
            this.AddFilterBtn.Click += new System.EventHandler(this.AddFilterBtn_Click);
            // 
            // RemoveFilterBtn
            // 
            this.RemoveFilterBtn.Font = new System.Drawing.Font("SimHei", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.RemoveFilterBtn.Image = global::FilterControl.Properties.Resources.Minus;
            this.RemoveFilterBtn.Location = new System.Drawing.Point(648, 3);
            this.RemoveFilterBtn.Name = "RemoveFilterBtn";
            this.RemoveFilterBtn.Size = new System.Drawing.Size(21, 21);
            this.RemoveFilterBtn.TabIndex = 8;
            this.toolTip.SetToolTip(this.RemoveFilterBtn, "Remove filter");
            this.RemoveFilterBtn.UseVisualStyleBackColor = true;
            this.RemoveFilterBtn.Click += new System.EventHandler(this.RemoveFilterBtn_Click);
            // 
            // ValueUD
            // 
            this.ValueUD.Location = new System.Drawing.Point(415, 4);
            this.ValueUD.Name = "ValueUD";
            this.ValueUD.Size = new System.Drawing.Size(200, 20);
            this.ValueUD.TabIndex = 9;
            this.ValueUD.ValueChanged += new System.EventHandler(this.ValueChanged);
            // 
            // ValueDec
            // 
            this.ValueDec.AllowNegative = true;
            this.ValueDec.Location = new System.Drawing.Point(415, 4);
            this.ValueDec.MaxLength = 20;
            this.ValueDec.Name = "ValueDec";
            this.ValueDec.Size = new System.Drawing.Size(200, 20);
            this.ValueDec.TabIndex = 10;
            this.ValueDec.TextChanged += new System.EventHandler(this.ValueChanged);
            // 
            // toolTip
            // 
            this.toolTip.AutomaticDelay = 0;
            this.toolTip.AutoPopDelay = 5000;
            this.toolTip.InitialDelay = 0;
            this.toolTip.ReshowDelay = 0;
            // 
            // Filter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ValueDec);
            this.Controls.Add(this.ValueUD);
            this.Controls.Add(this.ValueDT);
            this.Controls.Add(this.RemoveFilterBtn);
            this.Controls.Add(this.AddFilterBtn);
            this.Controls.Add(this.ValueCB);
            this.Controls.Add(this.ValueTxt);
            this.Controls.Add(this.ConstraintCB);
            this.Controls.Add(this.FieldCB);
            this.Name = "Filter";
            this.Size = new System.Drawing.Size(678, 27);
            ((System.ComponentModel.ISupportInitialize)(this.ValueUD)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

    }
}
