/*
 * Builds a fixed-size licence key dialog in code; OK closes it only when the handler attached to
 * OnValidateLicenseKey accepts the typed text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AquaLinkRG.License
{
	/// <summary>
	/// Asks the user for a licence key; OK closes the dialog only when the validator accepts the
	/// typed key.
	/// </summary>
	public class LicenseForm : Form
	{
		public delegate bool LicenseKeyValidator(string licenseKey);

		public event LicenseKeyValidator OnValidateLicenseKey;

		#region Constructors
		public LicenseForm()
		{
			Text = "AquaLink RG License";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(360, 110);

			var label = new Label { Text = "License key:", Location = new Point(12, 15), AutoSize = true };
			_KeyBox = new TextBox { Location = new Point(12, 35), Width = 336 };
			var okButton = new Button { Text = "OK", Location = new Point(192, 72) };
			// Cancel and Escape close the dialog with DialogResult.Cancel without running the
			// validator.
			var cancelButton = new Button { Text = "Cancel", Location = new Point(273, 72), DialogResult = DialogResult.Cancel };
			okButton.Click += new EventHandler(OkButton_Click);
			Controls.AddRange(new Control[] { label, _KeyBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}
		#endregion

		#region Properties
		public string LicenseKey
		{
			get { return _KeyBox.Text; }
			set { _KeyBox.Text = value; }
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// With no handler attached, every key is rejected. With several handlers, the multicast
		/// call returns only the last one's result. Setting DialogResult closes a modal dialog; on
		/// rejection the dialog stays open.
		/// </summary>
		private void OkButton_Click(object sender, EventArgs e)
		{
			if (OnValidateLicenseKey != null && OnValidateLicenseKey(LicenseKey))
			{
				DialogResult = DialogResult.OK;
			}
			else
			{
				MessageBox.Show(this, "The license key is invalid.", "Invalid License Key");
			}
		}
		#endregion

		#region Data Members
		private TextBox _KeyBox;
		#endregion
	}
}
