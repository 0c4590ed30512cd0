using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace FilterControl {
    public partial class FilterContainer {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        public Timer FilterTmr;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.FilterTmr = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // FilterTmr
            // 
            this.FilterTmr.Interval = 500;
            this.FilterTmr.Tick += new System.EventHandler(this.FilterTmr_Tick);
            // 
            // FilterContainer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.MinimumSize = new System.Drawing.Size(678, 27);
            this.Name = "FilterContainer";
            this.Size = new System.Drawing.Size(678, 27);
            this.ResumeLayout(false);
        }
    }
}
