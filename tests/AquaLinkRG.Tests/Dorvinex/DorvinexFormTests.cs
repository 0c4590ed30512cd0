using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Dorvinex;
using Xunit;

namespace AquaLinkRG.Tests
{
	[CollectionDefinition("Dorvinex", DisableParallelization = true)]
	public class DorvinexCollection { }

	/// <summary>
	/// The Dorvinex windows and controls, shown under Xvfb and driven through their own handlers.
	/// </summary>
	[Collection("Dorvinex")]
	public class DorvinexFormTests
	{
		internal static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
		}

		internal static void Invoke(object owner, string handler)
		{
			owner.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, new object[] { null, EventArgs.Empty });
		}

		/// <summary>
		/// Runs the action while a timer on this thread hands every other open form to the driver.
		/// </summary>
		internal static void WithDialogs(Action action, Action<Form> driver, params Form[] own)
		{
			var timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				foreach (Form dialog in Application.OpenForms.Cast<Form>().Except(own).ToList())
					driver(dialog);
			};
			timer.Start();
			try { action(); }
			finally { timer.Dispose(); }
		}

		[Fact]
		public void AldatorFormReopensAtTheBoundsItClosedWith()
		{
			string name = "Form" + Guid.NewGuid().ToString("N");
			var bounds = new[] { new Rectangle(40, 60, 320, 240), new Rectangle(90, 110, 300, 200) };
			try
			{
				// Two forms under one name are numbered apart, so each keeps its own settings.
				var first = bounds.Select(b => new AldatorForm { Name = name, StartPosition = FormStartPosition.Manual }).ToList();
				first.ForEach(f => f.Show());
				for (int i = 0; i < 2; i++)
					first[i].Bounds = bounds[i];
				Application.DoEvents();
				first.ForEach(f => f.Close());

				var again = bounds.Select(b => new AldatorForm { Name = name, StartPosition = FormStartPosition.Manual }).ToList();
				again.ForEach(f => f.Show());
				Application.DoEvents();
				Assert.Equal(bounds, again.Select(f => new Rectangle(f.Location, f.Size)));
				Assert.All(again, f => Assert.Equal(FormWindowState.Normal, f.WindowState));
				again.ForEach(f => f.Close());
			}
			finally
			{
				foreach (string file in Directory.GetFiles(Application.LocalUserAppDataPath, name + "*"))
					File.Delete(file);
			}
		}

		class KeyBox : DecimalInputBox
		{
			public bool Refuses(char key)
			{
				var e = new KeyPressEventArgs(key);
				OnKeyPress(e);
				return e.Handled;
			}
		}

		[Fact]
		public void DecimalInputBoxRefusesLettersAndGivesTheValueShown()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			try
			{
				using (var box = new KeyBox())
				{
					// A refused key beeps through the native stand-in.
					Assert.True(box.Refuses('x'));
					Assert.False(box.Refuses('7'));
					box.Text = "100";
					Assert.Equal(100.0, box.DoubleValue);
					box.Text = "-2.50e";
					Assert.Equal(-2.5m, box.DecimalValue);
					// A decimal separator goes in the mantissa, not in the exponent.
					box.Text = "1e5";
					box.SelectionStart = 0;
					Assert.False(box.Refuses('.'));
					box.SelectionStart = 3;
					Assert.True(box.Refuses('.'));
					// The culture's separator, typed a second time, is refused.
					Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
					box.Text = "1,5";
					box.SelectionStart = 3;
					Assert.True(box.Refuses(','));
				}
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void EULAViewerShowsTheTextGiven()
		{
			using (var viewer = new EULAViewer { EULAText = "You may use this program." })
			{
				viewer.Show();
				Application.DoEvents();
				var box = Field<RichTextBox>(viewer, "_EULATxt");
				Assert.Equal("You may use this program.", box.Text);
				Assert.True(box.ReadOnly && box.Visible);
			}
		}

		[Fact]
		public void FileSelectControlHandsOnThePathChosen()
		{
			string file = Path.GetTempFileName();
			var host = new Form();
			var control = new FileSelectControl();
			host.Controls.Add(control);
			host.Show();
			try
			{
				// The file dialog gets the path typed into its file name box and its Open button pressed.
				WithDialogs(() => Invoke(control, "SelectFileBtn_Click"), dialog =>
				{
					dialog.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
					((Button)dialog.AcceptButton).PerformClick();
				}, host);
				Assert.Equal(file, control.FilePath);
			}
			finally
			{
				host.Close();
				File.Delete(file);
			}
		}
	}
}
