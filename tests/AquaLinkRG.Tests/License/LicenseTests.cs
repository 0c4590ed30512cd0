/*
 * Exercises the trial licence by running its private constructor once per simulated program start,
 * checking what it writes to the stored licence info, how launch days and calendar days limit the
 * trial, how an old isolated-storage licence file is taken over, and how the key dialog handles a
 * refused key. The constructor and Dispose both run Clean, so each test starts and ends with no
 * registry key and no old file.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AquaLinkRG.License;
using Dorvinex;
using Microsoft.Win32;
using Xunit;

namespace AquaLinkRG.Tests
{
	/// <summary>
	/// The licence keeps its state in the current user's registry and in isolated storage; each
	/// test starts and ends with both cleared. A start of the program is the licence's private
	/// constructor, as the singleton runs it once per process.
	/// </summary>
	public class LicenseTests : IDisposable
	{
		const string _ParentPath = @"Software\Dorvinex Devices, Inc";
		const string _KeyPath = _ParentPath + @"\AquaLink RG";
		const string _OldFile = "AquaLinkRG.lic";

		public LicenseTests() { Clean(); }
		public void Dispose() { Clean(); }

		static void Clean()
		{
			// The false argument makes a missing key no error, so Clean works when nothing was
			// stored.
			Registry.CurrentUser.DeleteSubKeyTree(_KeyPath, false);
			// The vendor key is removed only if it holds nothing else, so other values under it
			// stay.
			using (var parent = Registry.CurrentUser.OpenSubKey(_ParentPath))
				if (parent != null && parent.SubKeyCount == 0 && parent.ValueCount == 0)
					Registry.CurrentUser.DeleteSubKey(_ParentPath, false);
			// The old licence file is looked up in the same isolated store the config class hands
			// out.
			var store = AldatorBinIsolatedConfig<object>.GetStore();
			if (store.FileExists(_OldFile))
				store.DeleteFile(_OldFile);
		}

		static AquaLinkRGLicense Start()
		{
			// The true argument lets Activator call the non-public constructor, giving a new start
			// without the singleton's cached instance.
			return (AquaLinkRGLicense)Activator.CreateInstance(typeof(AquaLinkRGLicense), true);
		}

		/// <summary>
		/// Stores a trial as an earlier run would have left it, last launched today, and starts.
		/// </summary>
		static AquaLinkRGLicense StartWith(int trialDays, int daysToEnd, int launchDays)
		{
			// LastLaunchDate set to today means this start adds no launch day, so the licence sees
			// exactly the count given.
			new AquaLinkRGLicenseInfo
			{
				TrialLength = TimeSpan.FromDays(trialDays),
				EndOfTrial = DateTime.Today.AddDays(daysToEnd),
				LastLaunchDate = DateTime.Today,
				LaunchDayCount = launchDays,
				LicenseKey = string.Empty,
			}.Save();
			return Start();
		}

		[Fact]
		public void FirstStartWritesTrialAndEachLaunchDayCountsOnce()
		{
			var license = Start();
			var info = AquaLinkRGLicenseInfo.Load();
			Assert.Equal(TimeSpan.FromDays(60), info.TrialLength);
			Assert.Equal(DateTime.Today.AddDays(60), info.EndOfTrial);
			Assert.Equal(DateTime.Today, info.LastLaunchDate);
			Assert.Equal(1, info.LaunchDayCount);
			// The calendar allows 60 days and launch days allow 60 - 1 = 59, so 59 is left.
			Assert.Equal(59, license.NumTrialDaysLeft);
			Assert.False(license.IsLicenseExpired());

			// A second start on the same day leaves the count at 1.
			Start();
			Assert.Equal(1, AquaLinkRGLicenseInfo.Load().LaunchDayCount);

			// Backdating the last launch by a day makes the next start count a new day.
			info.LastLaunchDate = DateTime.Today.AddDays(-1);
			info.Save();
			Start();
			info = AquaLinkRGLicenseInfo.Load();
			Assert.Equal(2, info.LaunchDayCount);
			Assert.Equal(DateTime.Today, info.LastLaunchDate);
		}

		[Fact]
		public void DaysLeftIsTheSmallerOfCalendarAndLaunchDays()
		{
			// The calendar allows 10 and launch days 60 - 57 = 3; the smaller, 3, is reported.
			Assert.Equal(3, StartWith(60, 10, 57).NumTrialDaysLeft);
			// The calendar allows 5 and launch days 60 - 10 = 50, so 5.
			Assert.Equal(5, StartWith(60, 5, 10).NumTrialDaysLeft);

			var license = StartWith(60, 0, 10);
			Assert.Equal(0, license.NumTrialDaysLeft);
			Assert.True(license.IsLicenseExpired());

			// All 60 launch days used expires the trial even with 30 calendar days left.
			license = StartWith(60, 30, 60);
			Assert.Equal(0, license.NumTrialDaysLeft);
			Assert.True(license.IsLicenseExpired());

			// A trial length of 0 is not a trial, so a past end date and a high launch count do
			// not expire it.
			license = StartWith(0, -5, 100);
			Assert.False(license.IsTrial);
			Assert.False(license.IsLicenseExpired());
		}

		[Fact]
		public void OldLicenseFileIsTakenOverIntoRegistryAndDeleted()
		{
			// The old file type is not public, so it is reached by name, built through its
			// non-public constructor and filled by reflection.
			var type = typeof(AquaLinkRGLicenseInfo).Assembly.GetType("AquaLinkRG.License.AquaLinkRGLicenseFile");
			var file = Activator.CreateInstance(type, true);
			type.GetField("TrialLength").SetValue(file, TimeSpan.FromDays(30));
			type.GetField("EndOfTrial").SetValue(file, DateTime.Today.AddDays(20));
			type.GetField("LastLaunchDate").SetValue(file, DateTime.Today.AddDays(-1));
			type.GetField("LaunchDayCount").SetValue(file, 5);
			type.GetField("LicenseKey").SetValue(file, "old key");
			type.GetMethod("Save", Type.EmptyTypes).Invoke(file, null);
			Assert.True(AldatorBinIsolatedConfig<object>.GetStore().FileExists(_OldFile));

			var license = Start();
			Assert.False(AldatorBinIsolatedConfig<object>.GetStore().FileExists(_OldFile));
			var info = AquaLinkRGLicenseInfo.Load();
			Assert.Equal(TimeSpan.FromDays(30), info.TrialLength);
			Assert.Equal(DateTime.Today.AddDays(20), info.EndOfTrial);
			// Its last launch was yesterday, so the taking-over start also counts a new day: 5
			// becomes 6.
			Assert.Equal(6, info.LaunchDayCount);
			Assert.Equal("old key", info.LicenseKey);
			// The calendar allows 20 and launch days 30 - 6 = 24, so 20.
			Assert.Equal(20, license.NumTrialDaysLeft);
		}

		/// <summary>
		/// A timer on the dialog's thread types a key and presses OK, reads and closes the message
		/// box that follows, then presses Cancel on the dialog that stayed open.
		/// </summary>
		[Fact]
		public void TypedKeyIsRefusedAndCancelReturnsFalse()
		{
			var license = StartWith(60, 40, 3);
			bool? result = null;
			string messageCaption = null;
			Exception error = null;
			var cancelledOpenForm = false;
			// GetLicenseFromUser shows a modal dialog, so it runs on its own STA thread whose
			// message loop also runs the driving timer.
			var thread = new Thread(() =>
			{
				var step = 0;
				var ticks = 0;
				var timer = new System.Windows.Forms.Timer { Interval = 100 };
				timer.Tick += (s, e) =>
				{
					var forms = Application.OpenForms.Cast<Form>().ToList();
					var form = forms.OfType<LicenseForm>().FirstOrDefault();
					// The message box is found as the open form owned by the licence dialog.
					var messageBox = forms.FirstOrDefault(f => form != null && f.Owner == form);
					// After 200 ticks, about 20 seconds, whatever is open is closed so a stuck
					// dialog cannot hang the test.
					if (++ticks > 200)
						(messageBox ?? form)?.Close();
					else if (messageBox != null)
					{
						messageCaption = messageBox.Text;
						messageBox.Close();
					}
					else if (form != null && step == 0)
					{
						step = 1;
						form.LicenseKey = "ABCDE-FGHIJ-KL090-MNOPQ";
						// The click is posted with BeginInvoke so it runs after this tick returns,
						// while OK's handler shows its message box.
						form.BeginInvoke((Action)(() => ((Button)form.AcceptButton).PerformClick()));
					}
					else if (form != null && step == 1 && messageCaption != null)
					{
						// Cancel is pressed only once the message box has been read and closed.
						step = 2;
						cancelledOpenForm = true;
						((Button)form.CancelButton).PerformClick();
					}
				};
				timer.Start();
				try { result = license.GetLicenseFromUser(); }
				catch (Exception ex) { error = ex; }
				timer.Dispose();
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			// An exception on the dialog thread is rethrown here so it fails the test instead of
			// being lost.
			if (error != null)
				throw error;

			Assert.Equal("Invalid License Key", messageCaption);
			Assert.True(cancelledOpenForm);
			Assert.False(result);
			// The refused key leaves the stored trial exactly as StartWith wrote it.
			var info = AquaLinkRGLicenseInfo.Load();
			Assert.Equal(TimeSpan.FromDays(60), info.TrialLength);
			Assert.Equal(DateTime.Today.AddDays(40), info.EndOfTrial);
			Assert.Equal(string.Empty, info.LicenseKey);
			Assert.Equal(40, license.NumTrialDaysLeft);
		}
	}
}
