using System;
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using FlawlessCode;
using Microsoft.CSharp;
using Xunit;

namespace AquaLinkRG.Tests
{
	/// <summary>
	/// Under the test host the entry assembly is unset, so DecaProgram's names and Guid cannot come
	/// from it: a small program deriving from DecaProgram, with its own Guid, company and product,
	/// is built here and run as a process of its own.
	/// </summary>
	public class DecaProgramTests : IDisposable
	{
		readonly string _Dir = Path.Combine(Path.GetTempPath(), "deca-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			Directory.Delete(_Dir, true);
		}

		/// <summary>
		/// Starts openbox on the display and waits until it runs; its settings go to the folder given.
		/// </summary>
		internal static Process StartWindowManager(string dir)
		{
			string ready = Path.Combine(dir, "wm-ready");
			var wmStart = new ProcessStartInfo("openbox", "--startup \"touch " + ready + "\"") { UseShellExecute = false };
			wmStart.EnvironmentVariables["XDG_CONFIG_HOME"] = wmStart.EnvironmentVariables["XDG_CACHE_HOME"] = dir;
			Process wm = Process.Start(wmStart);
			for (int i = 0; i < 100 && !File.Exists(ready); i++)
				Thread.Sleep(100);
			return wm;
		}

		const string Source = @"
[assembly: System.Runtime.InteropServices.Guid(""{0}"")]
[assembly: System.Reflection.AssemblyCompany(""AquaLinkRG Tests"")]
[assembly: System.Reflection.AssemblyProduct(""Deca Program"")]
class TestProgram : Dorvinex.DecaProgram
{{
	static void Main(string[] args)
	{{
		HandleException(new System.Exception(""outer"", new System.IO.IOException(""inner"")));
		HandleException(new Dorvinex.DecaException(""deca failure""));
		InitProgramThread();
		System.Console.Write(DataLocation);
		if (args.Length == 0 || args[0] != ""window"")
			return;
		// The window minimizes itself once the window manager has it, then says each state it takes
		// (Mono raises no SizeChanged on a restore), and closes when it is brought back.
		System.Console.WriteLine();
		_Form = new Dorvinex.AldatorForm();
		var timer = new System.Windows.Forms.Timer {{ Interval = 500 }};
		var said = System.Windows.Forms.FormWindowState.Normal;
		bool asked = false;
		timer.Tick += (s, e) =>
		{{
			if (!asked)
				_Form.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			else if (_Form.WindowState != said)
			{{
				said = _Form.WindowState;
				System.Console.WriteLine(said);
				if (said == System.Windows.Forms.FormWindowState.Normal)
					_Form.Close();
			}}
			asked = true;
		}};
		_Form.Shown += (s, e) => timer.Start();
		System.Windows.Forms.Application.Run(_Form);
	}}
}}";

		Process Start(string exe, string arguments)
		{
			var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { UseShellExecute = false, RedirectStandardOutput = true };
			start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(_Dir, "config");
			start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(_Dir, "data");
			return Process.Start(start);
		}

		string Run(string exe, string arguments)
		{
			using (Process process = Start(exe, arguments))
			{
				if (!process.WaitForExit(30000))
					process.Kill();
				Assert.True(process.HasExited, "the program did not end by itself");
				Assert.Equal(0, process.ExitCode);
				return process.StandardOutput.ReadToEnd();
			}
		}

		[Fact]
		public void ProgramStartsLogsErrorsAndHandsItsArgumentsToTheFirstInstance()
		{
			Directory.CreateDirectory(_Dir);
			string bin = AppDomain.CurrentDomain.BaseDirectory;
			foreach (string file in new[] { "Dorvinex.dll", "Dorvinex.dll.config", "FlawlessCode.dll", "libwinapi.so" })
				File.Copy(Path.Combine(bin, file), Path.Combine(_Dir, file));
			Guid id = Guid.NewGuid();
			string exe = Path.Combine(_Dir, "TestProgram.exe");
			var parameters = new CompilerParameters(new[] { Path.Combine(_Dir, "Dorvinex.dll"), "System.dll", "System.Windows.Forms.dll" }, exe) { GenerateExecutable = true };
			CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, string.Format(Source, id));
			Assert.DoesNotContain(built.Errors.Cast<CompilerError>(), e => !e.IsWarning);

			// Alone, the program is the first instance: it listens until it ends.
			string dataLocation = Run(exe, "");
			Assert.Equal(Path.Combine(_Dir, "config", "AquaLinkRG Tests", "Deca Program"), dataLocation);
			string log = File.ReadAllText(Path.Combine(dataLocation, "Events.Log"));
			Assert.Contains("Deca_Program Error: Error Stack", log);
			Assert.Contains("1) System.Exception: outer", log);
			Assert.Contains("2) System.IO.IOException: inner", log);
			Assert.Contains("Dorvinex.DecaException: deca failure", log);

			// While a first instance listens, the program learns it is not first, hands its arguments over and ends.
			var received = new List<string[]>();
			using (var first = new SingleInstance(id))
			using (var arrived = new ManualResetEventSlim())
			{
				Assert.True(first.IsFirstInstance);
				first.ArgumentsReceived += (s, e) => { received.Add(e.Args); arrived.Set(); };
				first.ListenForArgumentsFromSuccessiveInstances();
				Assert.Equal("", Run(exe, "open \"two words\""));
				Assert.True(arrived.Wait(10000));
			}
			Assert.Equal(new[] { exe, "open", "two words" }, received.Single());

			// Under a window manager, a first program that runs minimized is brought back to Normal
			// by a later start, which ends without a window of its own.
			using (Process wm = StartWindowManager(_Dir))
			using (Process first = Start(exe, "window"))
			using (var states = new BlockingCollection<string>())
			{
				try
				{
					first.OutputDataReceived += (s, e) => { if (e.Data != null) states.Add(e.Data); };
					first.BeginOutputReadLine();
					string state;
					while (states.TryTake(out state, 20000) && state != "Minimized") { }
					Assert.Equal("Minimized", state);
					Assert.Equal("", Run(exe, "window"));
					Assert.True(states.TryTake(out state, 20000));
					Assert.Equal("Normal", state);
					Assert.True(first.WaitForExit(20000));
				}
				finally
				{
					if (!first.HasExited) first.Kill();
					wm.Kill();
				}
			}
		}
	}
}
