using System;
using System.Drawing;
using System.Windows.Forms;

namespace Dorvinex
{
    public class AldatorForm : Form
    {
		#region Constructors
		public AldatorForm()
		{
			// Starts both tracked states from the designer value; the current state begins at the
			// enum default until the first size change.
			_PreviousWindowState = WindowState;
			SizeChanged += Form_SizeChanged;
			Load += Form_Load;
            FormClosing += Form_FormClosing;
        }
		#endregion

		#region Accessors
		public FormWindowState PreviousWindowState
		{
			get { return _PreviousWindowState; }
		}
		#endregion

		#region Callbacks
		private void Form_Load(object sender, EventArgs e)
		{
			// This first chunk needs to always happen at first form load
			_NameID = _FormList.Add(Name);
			// The key from _FormList.Add is what separates stored settings for forms that share
			// the same Name.
			_Config = new DecaFormConfig(_NameID);

			// This first try is to recover stored settings, and the catch fills in the 
			// current values so they are written for future sessions.
			try
			{
				// If this location works, _Config is completely filled in
				RestoreState();
			}
			catch
			{
				// Store the default states into config
				_Config.MaximizedBounds = MaximizedBounds;
				_Config.RestoreBounds = new Rectangle(Location, Size);
				_Config.WindowState = WindowState;

				// Runs again so that the form is set from the freshly filled values; any exception
				// thrown here is not caught.
				RestoreState();
			}
		}

		private void RestoreState()
		{
			// Pull the configuration out of the _Config instance
			MaximizedBounds = _Config.MaximizedBounds;
			Location = _Config.RestoreBounds.Location;
			Size = _Config.RestoreBounds.Size;
			WindowState = _Config.WindowState;
		}

		private void Form_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Save the current state to the config
			_Config.MaximizedBounds = MaximizedBounds;
			// When maximized or minimized, Location and Size do not give the normal bounds, so
			// RestoreBounds is saved instead.
			_Config.RestoreBounds = (WindowState != FormWindowState.Normal) ? RestoreBounds : new Rectangle(Location, Size);
			// A minimized state is stored as Normal so the next session does not open minimized.
			_Config.WindowState = (WindowState == FormWindowState.Minimized) ? FormWindowState.Normal : WindowState;
			_Config.Save();

			// Remove this instance from the list
			_FormList.Remove(_NameID);
		}

		// Called whenever the form is successfully sized
		private void Form_SizeChanged(object sender, EventArgs e)
		{
			if (_CurrentWindowState != WindowState)
			{
				// Records the state left behind, only when the state actually changes.
				_PreviousWindowState = _CurrentWindowState;
				_CurrentWindowState = WindowState;
			}
		}
		#endregion

		#region Data Members
		private static readonly FormList _FormList = new FormList();

		private DecaFormConfig _Config;
		private string _NameID;

		private FormWindowState _PreviousWindowState;
		private FormWindowState _CurrentWindowState;
		#endregion Data Members
	}
}
