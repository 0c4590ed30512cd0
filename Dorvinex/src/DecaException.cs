using System;

namespace Dorvinex
{
	/// <summary>
	/// Base exception of the Dorvinex programs; the log flag writes it to the log when it is made.
	/// </summary>
	public class DecaException : Exception
	{
		#region Constructors
		public DecaException() { }
		public DecaException(string message) : base(message) { }
		public DecaException(string message, Exception innerException, bool log) : this(null, message, innerException, log) { }
		public DecaException(object source, string message, Exception innerException, bool log)
			: base(message, innerException)
		{
			if (source != null)
				Source = source.GetType().Name;
			if (log)
				Dump(this);
		}
		#endregion

		#region Methods
		public static DecaLog Log { set { _Log = value; } }

		public static void Dump(DecaException ex)
		{
			if (_Log != null)
				_Log.Error(ex.ToString());
		}
		#endregion

		#region Data Members
		private static DecaLog _Log;
		#endregion
	}
}
