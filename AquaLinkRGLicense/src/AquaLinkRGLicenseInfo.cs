/*
 * Stores the trial state under a per-user registry key. Value names and most values pass through
 * ToBase64 on the way in and FromBase64 on the way out, while the license key stays plain text.
 * Load creates any missing value with a default before parsing it, so a first run yields a fresh
 * trial. AquaLinkRGLicenseFile holds the same fields in an isolated-storage file, which the
 * license class reads once and then deletes.
 */
using Microsoft.Win32;
using System;
using Dorvinex;

namespace AquaLinkRG.License
{
	public class AquaLinkRGLicenseInfo
	{
		public TimeSpan TrialLength;
		public DateTime EndOfTrial;
		public DateTime LastLaunchDate;
		public int LaunchDayCount;
		public string LicenseKey;

		static readonly string _TrialLengthName = "TrialLength".ToBase64();
		static readonly string _EndOfTrialName = "EndOfTrial".ToBase64();
		static readonly string _LastLaunchDateName = "LastLaunchDate".ToBase64();
		static readonly string _LaunchDayCountName = "LaunchDayCount".ToBase64();
		const string _LicenseKeyName = "LicenseKey";

        /// <summary>
        /// Missing values are created with defaults: a 60-day trial ending 60 days from today,
        /// no launch yet (so the first start counts as a launch day), and a count of zero.
        /// </summary>
        public static AquaLinkRGLicenseInfo Load()
		{
			var regKey = GetAppRegKey();
			var ret = new AquaLinkRGLicenseInfo();
			try
			{
				var defaultTrialLength = new TimeSpan(60, 0, 0, 0);
				var val = regKey.GetOrCreateValue(_TrialLengthName, defaultTrialLength.ToString().ToBase64());
				// Parse reads the text that Save wrote with ToString, and both use the current
				// culture's formats.
				ret.TrialLength = TimeSpan.Parse(val.ToString().FromBase64());

				// The default end date is computed from the TrialLength just read, so a stored
				// length with a missing end date gives today plus that length.
				val = regKey.GetOrCreateValue(_EndOfTrialName, (DateTime.Today + ret.TrialLength).ToString().ToBase64());
				ret.EndOfTrial = DateTime.Parse(val.ToString().FromBase64());

				val = regKey.GetOrCreateValue(_LastLaunchDateName, DateTime.MinValue.ToString().ToBase64());
				ret.LastLaunchDate = DateTime.Parse(val.ToString().FromBase64());

				val = regKey.GetOrCreateValue(_LaunchDayCountName, (0).ToString().ToBase64());
				ret.LaunchDayCount = int.Parse(val.ToString().FromBase64());

				ret.LicenseKey = regKey.GetOrCreateValue(_LicenseKeyName, string.Empty).ToString();
			}
			finally
			{
				// Closing the key in finally releases it even when a stored value fails to parse;
				// that exception still reaches the caller.
				regKey.Close();
			}
			return ret;
		}

		public void Save()
		{
			var regKey = GetAppRegKey();
			try
			{
				regKey.SetValue(_TrialLengthName, TrialLength.ToString().ToBase64());
				regKey.SetValue(_EndOfTrialName, EndOfTrial.ToString().ToBase64());
				regKey.SetValue(_LastLaunchDateName, LastLaunchDate.ToString().ToBase64());
				regKey.SetValue(_LaunchDayCountName, LaunchDayCount.ToString().ToBase64());
				regKey.SetValue(_LicenseKeyName, LicenseKey);
			}
			finally
			{
				regKey.Close();
			}		
		}

		public static RegistryKey GetAppRegKey()
		{
			var parentKey = Registry.CurrentUser;
			// The key is opened writable because Load may create values and Save writes them, and
			// callers must close the key this returns.
			RegistryKey regKey = parentKey.OpenOrCreateSubKey(@"Software\Dorvinex Devices, Inc\AquaLink RG", true);
			return regKey;
		}
	}

	[Serializable]
    class AquaLinkRGLicenseFile : AldatorBinIsolatedConfig<AquaLinkRGLicenseFile>
	{
		[NonSerialized]
		const string _Filename = "AquaLinkRG.lic";

		public TimeSpan TrialLength;
		public DateTime EndOfTrial;
		public DateTime LastLaunchDate;
		public int LaunchDayCount;
		public string LicenseKey;

		public static AquaLinkRGLicenseFile Load()
		{
			AquaLinkRGLicenseFile ret = null;
			ret = Load(_Filename);
			return ret;
		}

		public void Save()
		{
			Save(_Filename);
		}

		/// <summary>
		/// Removes the file from the store that GetStore returns; the license constructor calls
		/// this after copying the fields.
		/// </summary>
		public static void Delete()
		{
			var store = GetStore();
			store.DeleteFile(_Filename);
		}
	}
}
