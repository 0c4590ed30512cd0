/*
 * Read-only window whose EULAText property reads and writes the text of its single rich text box.
 */
using System.Windows.Forms;

namespace Dorvinex
{
    public partial class EULAViewer : Form
    {
        public string EULAText
        {
            get { return _EULATxt.Text; }
            set { _EULATxt.Text = value; }
        }

        public EULAViewer()
        {
            InitializeComponent();
        }
    }
}
