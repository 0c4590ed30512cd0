// Stand-in for the outside LicenseKey library (GenerateKey), whose key scheme cannot be had.
// It keeps the settings its caller gives and checks that a key has the shape of the template,
// but it cannot decode any key, so DisassembleKey refuses every key: no key can pass the
// licence check.
using System;

namespace LicenseKey
{
	public class GenerateKey
	{
		public bool UseBytes { get; set; }
		public bool UseBase10 { get; set; }
		public int MaxTokens { get; set; }
		public string LicenseTemplate { get; set; }
		public string LicenseKey { get; set; }

		/// <summary>
		/// Would give the digits of the key that stand where the template holds the given token.
		/// </summary>
		public string DisassembleKey(string token)
		{
			if (LicenseTemplate == null || LicenseKey == null || LicenseKey.Length != LicenseTemplate.Length)
				throw new ArgumentException("The license key does not fit the license template.");
			throw new NotSupportedException("The license key scheme is not available; no key is accepted.");
		}
	}
}
