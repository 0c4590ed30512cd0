using System.Diagnostics;

namespace Dorvinex
{
	/// <summary>
	/// Trace listener that writes failed assertions, and other trace output, to the log.
	/// </summary>
	public class AssertHandler : TraceListener
	{
		public AssertHandler(DecaLog log)
		{
			_Log = log;
		}

		public override void Fail(string message, string detailMessage)
		{
			_Log.Error("Assertion failed: " + message + " " + detailMessage);
		}

		public override void Write(string message) { _Log.Debug(message); }
		public override void WriteLine(string message) { _Log.Debug(message); }

		private readonly DecaLog _Log;
	}
}
