/*
 * Collects a contact message, with an optional file, and posts it over HTTP. The constructor sets
 * default selections, hides the file row and disables the input panel. The Shown handler then asks
 * wininet whether the machine is connected, and either enables the panel or closes the form. Send
 * requires a name and a message, disables the form, posts the fields with WebClient, uploads any
 * chosen file in a second request, and closes with OK. Failures raised as IOException or
 * WebException are shown in a warning box rather than thrown.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Dorvinex
{
    public partial class ContactDorvinexForm : Form
    {
        // Setting it shows or hides the file row; without the row the message box takes its room.
        public bool AllowFileUpload
        {
            get { return _AllowFileUpload; }
            set
            {
                _AllowFileUpload = value;
                _FileLbl.Visible = value;
                _BrowseBtn.Visible = value;
                _FileTxt.Visible = value;
                // At 132 the message box ends at 329, above the file label at 341. At 182 it
                // reaches 379, filling the hidden file row and stopping above Send at 395.
                _MessageRTB.Height = value ? 132 : 182;
            }
        }
        private bool _AllowFileUpload;

        public delegate void EventHandler(object sender, EventArgs eventArgs);

        //check for network connection
        private enum InternetConnectionState : int
        {
            /// <summary>
            /// InternetGetConnectedState writes these flags, but HasInternetConnection reads only
            /// the call's return value, never the flags.
            /// </summary>
            INTERNET_CONNECTION_MODEM = 0x1,
            INTERNET_CONNECTION_LAN = 0x2,
            INTERNET_CONNECTION_PROXY = 0x4,
            INTERNET_RAS_INSTALLED = 0x10,
            INTERNET_CONNECTION_OFFLINE = 0x20,
            INTERNET_CONNECTION_CONFIGURED = 0x40,
        }

        public ContactDorvinexForm()
        {
            InitializeComponent();
            // Both lists are DropDownList style, so without a selection their Text would be empty.
            // Index 0 gives "Give Feedback" and "No response necessary".
            _ReasonCB.SelectedIndex = 0;
            _RespondCB.SelectedIndex = 0;

            AllowFileUpload = false;

            // Stays disabled until the Shown handler confirms a connection.
            _ContactDorvinexPnl.Enabled = false;
        }

        [DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState", CharSet = CharSet.Auto)]
        private static extern bool InternetGetConnectedState(
            ref InternetConnectionState lpdwFlags, int dwReserved);

        public static bool HasInternetConnection()
        {
            InternetConnectionState flags = 0;
            return InternetGetConnectedState(ref flags, 0);
        }

        private void SelectFile(object sender, EventArgs e)
        {
            if (_SelectFileDialog.ShowDialog() == DialogResult.Cancel)
                return;

            _FileTxt.Text = _SelectFileDialog.FileName;
        }

        private bool SendUsingWebClient()
        {
            try
            {
                using WebClient myWebClient = new WebClient
                {
                    BaseAddress = "https://www.contact-service.example/php-bin/app_ContactDorvinex.php"
                };

                NameValueCollection myNameValueCollection = new NameValueCollection
                {
                    { "EmailSubject", Application.ProductName + ": " + _ReasonCB.Text },
                    { "Name", _NameTxt.Text },
                    { "CompanyName", _CompanyNameTxt.Text },
                    { "Email", _EmailTxt.Text },
                    { "Telephone", _TelephoneMsk.Text },
                    { "RespondVia", _RespondCB.Text },
                    { "Message", _MessageRTB.Text },
                };
                // An empty address resolves to BaseAddress, and the fields go as one form POST
                // before any file is sent.
                myWebClient.UploadValues("", myNameValueCollection);

                if (_FileTxt.Text != string.Empty)
                {
                    // Runs only when a path was chosen, which needs the Browse row to be visible.
                    // The file goes in its own request to the same address.
                    myWebClient.UploadFile("", _FileTxt.Text);
                }

                return true;
            }
            catch (IOException)
            {
                ShowFailedMessage();
                return false;
            }
            catch (WebException)
            {
                ShowFailedMessage();
                return false;
            }
        }

        private void ShowFailedMessage()
        {
            MessageBox.Show(this,
                "We're sorry. Your message failed to be sent due to a connection issue.\n" +
                "\n" +
                "Alternatively you may email or call us.\n" +
                "Email: support@contact-service.example\n" +
                "Phone: 800-555-0100 (US and Canada)\n" +
                "       1-555-555-0101 (Outside US and Canada)",

                "Transmission Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void SendBtn_Click(object sender, EventArgs e)
        {
            if (_NameTxt.Text == string.Empty)
            {
                MessageBox.Show(this, "You must provide a name.", "Name field is empty");
                return;
            }

            if (_MessageRTB.Text == string.Empty)
            {
                MessageBox.Show(this, "You must provide a message.", "Message field is empty");
                return;
            }

            // Blocks further edits and a second Send while the synchronous upload runs.
            Enabled = false;

            SendUsingWebClient();

            // Setting DialogResult closes the modal form. This line is reached after any send
            // attempt, since SendUsingWebClient has already shown any failure.
            DialogResult = DialogResult.OK;
        }

        private void ContactDorvinexForm_Shown(object sender, EventArgs e)
        {
            if (HasInternetConnection())
            {
                _ContactDorvinexPnl.Enabled = true;
                _NameTxt.Select();
            }
            else
            {
                MessageBox.Show(this, "No internet connection detected. You must first connect to\n" +
                    "the internet in order to contact Dorvinex via this form.",
                    "No Internet Connection", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Without a connection the form closes right after the warning and never becomes
                // usable.
                Close();
            }
        }
    }
}
