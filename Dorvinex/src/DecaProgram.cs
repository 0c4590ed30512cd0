using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Dorvinex
{
	/// <summary>
	/// Base class for a Dorvinex program.
	/// </summary>
	public abstract class DecaProgram
	{
		#region Unmanaged dependency

		[DllImport("Kernel32.dll")]
		public static extern long WerRegisterFile([In] IntPtr filename, [In] WER_FILE_TYPE fileType, int flags);


		public enum WER_FILE_TYPE : int
		{
			WerFileTypeMicrodump = 1,
			WerFileTypeMinidump = 2,
			WerFileTypeHeapdump = 3,
			WerFileTypeUserDocument = 4,
			WerFileTypeOther = 5,
			WerFileTypeMax = 6,
		};
		const int WER_FILE_ANONYMOUS_DATA = 2;
		#endregion

		public static readonly string DataLocation;
		public static readonly DecaLog Log;
		protected static AldatorForm _Form;
		static FlawlessCode.SingleInstance _SingleInstance;

		public static bool FirstTime { get; set; }

		/// <summary>
		/// Static constructor which sets up error logging
		/// </summary>
		static DecaProgram()
		{
			DataLocation = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Application.CompanyName), Application.ProductName);
			Log = new DecaLog(DataLocation, Application.ProductName.Replace(' ', '_')); //use the data log location

			Directory.CreateDirectory(DataLocation);

			//Assign log to exception class
			DecaException.Log = Log;

			//Unmanaged exception stuff
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
			// Both events route to HandleException, so UI-thread and non-UI-thread crashes are
			// logged the same way.
			AppDomain.CurrentDomain.UnhandledException += OnUnHandledException;
			Application.ThreadException += OnUnHandledException;

			// Windows Error Reporting file registration exists only from Vista (major version 6)
			// on, so older systems skip it and crash reports carry no log attachment.
			if (Environment.OSVersion.Version.Major >= 6)
				WerRegisterFile(Marshal.StringToHGlobalUni(Path.Combine(DataLocation, "Events.Log")), WER_FILE_TYPE.WerFileTypeUserDocument, WER_FILE_ANONYMOUS_DATA);

			try
			{
				// Failed Trace assertions are routed into the log; a failure here is rethrown as a
				// DecaException so start-up stops.
				Trace.Listeners.Add(new AssertHandler(Log));
			}
			catch (Exception ex)
			{
				throw new DecaException(Application.ProductName + " failed during initialization.", ex, true);
			}
		}

		/// <summary>
		/// Builds a stack of errors.
		/// </summary>
		/// <param name="chainedEx">The last exception in the chain.</param>
		/// <returns>The entire error stack as a string.</returns>
		static string BuildErrorStack(Exception chainedEx)
		{
			// A null exception gives a fixed message instead of an empty stack.
			if (chainedEx == null) return "exception was not chained";

			string errorStack = "Error Stack \n----------------------------------\n";

			int exceptionNum = 1;
			Exception iterator = chainedEx;

			// Walks outward-in through InnerException; for an exception wrapping one inner
			// exception, this yields "1) outer" then "2) inner".
			while (iterator != null)
			{
				errorStack += exceptionNum + ") " + iterator + "\n";
				iterator = iterator.InnerException;
				exceptionNum++;
			}

			return errorStack;
		}

		public static void HandleException(Exception ex)
		{
			// DecaException does its own dumping; anything else is logged as a numbered chain.
			if (ex is DecaException)
			{
				DecaException.Dump((DecaException)ex);
			}
			else
			{
				Log.Error(BuildErrorStack(ex));
			}
		}

		protected static void OnUnHandledException(object sender, ThreadExceptionEventArgs eventArgs)
		{
			HandleException(eventArgs.Exception);
		}

		protected static void OnUnHandledException(object sender, UnhandledExceptionEventArgs eventArgs)
		{
			HandleException((Exception)eventArgs.ExceptionObject);
		}

		public static Guid GetEntryAssemblyGuid()
		{
			// Requires a GuidAttribute on the entry assembly; without one, indexing [0] throws.
			return new Guid((Assembly.GetEntryAssembly().GetCustomAttributes(typeof(GuidAttribute), false)[0] as GuidAttribute).Value);
		}

		protected static void InitProgramThread()
		{
			// The entry assembly GUID identifies the app, so every launch of the same program
			// finds the same first instance. The instance is kept for the program's life, so the
			// first one goes on listening.
			FlawlessCode.SingleInstance singleInstance = _SingleInstance = new FlawlessCode.SingleInstance(GetEntryAssemblyGuid());
			{
				if (singleInstance.IsFirstInstance)
				{
					singleInstance.ArgumentsReceived += singleInstance_ArgumentsReceived;
					singleInstance.ListenForArgumentsFromSuccessiveInstances();
				}
				else
				{
					// A later instance only forwards its command line to the first one, then ends.
					singleInstance.PassArgumentsToFirstInstance(Environment.GetCommandLineArgs());
					Environment.Exit(0);
				}
			}
		}

		static void singleInstance_ArgumentsReceived(object sender, FlawlessCode.ArgumentsReceivedEventArgs e)
		{
			// Arguments arriving before a form is set are dropped.
			if (_Form == null)
				return;

			Action<string[]> moveToFront = (string[] arguments) =>
				{
					// Only a minimized window is restored, to the state it had before minimizing.
					if (_Form.WindowState == FormWindowState.Minimized)
						_Form.WindowState = _Form.PreviousWindowState;
				};

			// Arguments come in off the UI thread, so the window change is marshalled through
			// Invoke.
			_Form.Invoke(moveToFront, new object[] { e.Args });
		}
	}
}
