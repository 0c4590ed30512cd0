using System;
using System.IO;

namespace Dorvinex
{
	/// <summary>
	/// Appends time-stamped entries to the program's Events.Log in the given directory.
	/// </summary>
	public class DecaLog
	{
		#region Constructors
		public DecaLog(string directory, string name)
		{
			_Path = Path.Combine(directory, "Events.Log");
			_Name = name;
		}
		#endregion

		#region Methods
		public void Error(string message) { Write("Error", message); }
		public void Warning(string message) { Write("Warning", message); }
		public void Debug(string message) { Write("Debug", message); }

		private void Write(string level, string message)
		{
			lock (_Lock)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(_Path));
				File.AppendAllText(_Path, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + _Name + " " + level + ": " + message + Environment.NewLine);
			}
		}
		#endregion

		#region Data Members
		// Shared by every log object, as several may write the same Events.Log.
		private static readonly object _Lock = new object();
		private readonly string _Path;
		private readonly string _Name;
		#endregion
	}
}
