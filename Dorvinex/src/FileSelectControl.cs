using System.Windows.Forms;

namespace Dorvinex
{
    public partial class FileSelectControl : UserControl
    {
        public FileSelectControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The path chosen with the Browse button; empty until one is chosen.
        /// </summary>
        public string FilePath
        {
            get { return _FileLocationTxt.Text; }
        }

        /// <summary>
        /// Cancel keeps the previous path; the text box is read-only, so only this button sets it.
        /// </summary>
        private void SelectFileBtn_Click(object sender, System.EventArgs e)
        {
            if (_SelectFileDialog.ShowDialog() == DialogResult.Cancel)
                return;

            _FileLocationTxt.Text = _SelectFileDialog.FileName;
        }
    }
}
