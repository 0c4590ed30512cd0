/*
 * Holds a window's restore bounds, maximized bounds and window state, and reads and writes them in
 * a file named after the form under the user's local application data folder. The named
 * constructor loads at once by copying the three values from the instance the inherited Load
 * returns, and Save writes the current values back to the same path.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Dorvinex
{
	public class DecaFormConfig : DecaConfig<DecaFormConfig>
	{
		protected Rectangle? _RestoreBounds;
		protected Rectangle? _MaximizedBounds;
		protected FormWindowState? _WindowState;

		public Rectangle RestoreBounds
		{
			// Each getter throws while its field is still null, so read these only after Load has
			// filled them or a setter has run.
			get { if (_RestoreBounds == null) throw new Exception(); return (Rectangle)_RestoreBounds; }
			set { _RestoreBounds = value; }
		}
		public Rectangle MaximizedBounds
		{
			get { if (_MaximizedBounds == null) throw new Exception(); return (Rectangle)_MaximizedBounds; }
			set { _MaximizedBounds = value; }
		}
		public FormWindowState WindowState
		{
			get { if (_WindowState == null) throw new Exception(); return (FormWindowState)_WindowState; }
			set { _WindowState = value; }
		}

		protected static string DataPath { get { return Application.LocalUserAppDataPath; } }
		protected string _Name;

		public DecaFormConfig()
		{
		}
		public DecaFormConfig(string name)
		{
			_Name = name;
			Load();
		}

		public void Load()
		{
			DecaFormConfig c = Load(Path.Combine(DataPath, _Name));

			_RestoreBounds = c._RestoreBounds;
			_MaximizedBounds = c._MaximizedBounds;
			_WindowState = c._WindowState;
		}

		public void Save()
		{
			base.Save(Path.Combine(DataPath, _Name));
		}
	}
}
