/*
 * Keeps the trial state in one lazily built instance. On construction it copies state from the old
 * license file if one exists and deletes that file; otherwise it reads the registry. It then
 * counts a new launch day and saves. Days left are the smaller of the calendar days and the launch
 * days that remain, and a key entered in the dialog resets the trial length.
 */
using System;
using System.Windows.Forms;
using Dorvinex;

namespace AquaLinkRG.License
{
	public class AquaLinkRGLicense : IDisposable
	{
		private readonly AquaLinkRGLicenseInfo _LicenseInfo;

		private AquaLinkRGLicense()
		{
			try
			{
				var licenseFile = AquaLinkRGLicenseFile.Load();
				_LicenseInfo = new AquaLinkRGLicenseInfo
				{
					TrialLength = licenseFile.TrialLength,
					EndOfTrial = licenseFile.EndOfTrial,
					LastLaunchDate = licenseFile.LastLaunchDate,
					LaunchDayCount = licenseFile.LaunchDayCount,
					LicenseKey = licenseFile.LicenseKey,
				};

				// Deleting the file after copying means later runs take the registry branch, and
				// the save below persists the copied values there.
				AquaLinkRGLicenseFile.Delete();
			}
			catch (System.IO.FileNotFoundException)
			{
				_LicenseInfo = AquaLinkRGLicenseInfo.Load();
			}

			// Only the first start on a given day adds to LaunchDayCount, so several starts in one
			// day count once.
			if (_LicenseInfo.LastLaunchDate != DateTime.Today)
			{
				++_LicenseInfo.LaunchDayCount;
				_LicenseInfo.LastLaunchDate = DateTime.Today;
			}
			_LicenseInfo.Save();
		}

		public bool IsLicenseExpired()
		{
			var ret = false;
			if (IsTrial)
			{
				ret = NumTrialDaysLeft <= 0;
			}
			return ret;
		}
		
		public bool IsTrial
		{
			get
			{
				return _LicenseInfo.TrialLength.Days > 0;
			}
		}

		public int NumTrialDaysLeft
		{
			get
			{
				var ret = 0;
				if (_LicenseInfo.EndOfTrial > DateTime.Today)
				{
					// For example, a trial ending in 10 days with TrialLength 60 and 55 launch
					// days gives Math.Min(10, 5) = 5.
					ret = Math.Min((_LicenseInfo.EndOfTrial - DateTime.Today).Days,
						_LicenseInfo.TrialLength.Days - _LicenseInfo.LaunchDayCount);
				}
				return ret;
			}
		}

		private void UpdateLicense(string licenseKey)
		{
			try
			{
				var key = new LicenseKey.GenerateKey
				{
					UseBytes = true,
					UseBase10 = false,
					MaxTokens = 1,
					LicenseTemplate = "xxxxx-xxxxx-xxppp-xxxxx",
					LicenseKey = licenseKey
				};

				var p = int.Parse(key.DisassembleKey("p"));
				var trialLength = new TimeSpan(p, 0, 0, 0);
				// A longer trial pushes EndOfTrial out by the difference, so going from 60 to 90
				// days adds 30. A shorter one keeps EndOfTrial and only lowers the launch-day
				// allowance. A key whose p part is 0 makes IsTrial false.
				if (trialLength > _LicenseInfo.TrialLength)
				{
					_LicenseInfo.EndOfTrial = _LicenseInfo.EndOfTrial + (trialLength - _LicenseInfo.TrialLength);
				}
				_LicenseInfo.TrialLength = trialLength;
				_LicenseInfo.LicenseKey = licenseKey;
				_LicenseInfo.Save();
			}
			catch (Exception ex)
			{
				throw new DecaException(this, "The license key provided is invalid", ex, true);
			}
		}

		private bool ValidateLicenseKey(string licenseKey)
		{
			var ret = true;
			try
			{
				UpdateLicense(licenseKey);
			}
			catch (Exception)
			{
				ret = false;
			}
			return ret;
		}

		public bool GetLicenseFromUser()
		{
			var f = new LicenseForm();
			f.LicenseKey = _LicenseInfo.LicenseKey;
			f.OnValidateLicenseKey += new LicenseForm.LicenseKeyValidator( this.ValidateLicenseKey );
			bool ret = f.ShowDialog() == DialogResult.OK;
			return ret;
		}

		private class SingletonCreator
		{
			internal static readonly AquaLinkRGLicense Instance = new AquaLinkRGLicense();
		}
		public static AquaLinkRGLicense Instance
		{
			get
			{
				return SingletonCreator.Instance;
			}
		}

		public void Dispose()
		{
			if (_LicenseInfo != null)
			{
				_LicenseInfo.Save();
			}
		}
	}
}
