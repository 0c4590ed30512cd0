using System;
using System.CodeDom.Compiler;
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

		const string Source = @"
[assembly: System.Runtime.InteropServices.Guid(""{0}"")]
[assembly: System.Reflection.AssemblyCompany(""AquaLinkRG Tests"")]
[assembly: System.Reflection.AssemblyProduct(""Deca Program"")]
class TestProgram : Dorvinex.DecaProgram
{{
	static void Main()
	{{
		HandleException(new System.Exception(""outer"", new System.IO.IOException(""inner"")));
		HandleException(new Dorvinex.DecaException(""deca failure""));
		InitProgramThread();
		System.Console.Write(DataLocation);
	}}
}}";

		string Run(string exe, string arguments)
		{
			var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { UseShellExecute = false, RedirectStandardOutput = true };
			start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(_Dir, "config");
			using (Process process = Process.Start(start))
			{
				string output = process.StandardOutput.ReadToEnd();
				Assert.True(process.WaitForExit(60000));
				Assert.Equal(0, process.ExitCode);
				return output;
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

			// Alone, the program is the first instance: it listens, then lets go as InitProgramThread returns.
			string dataLocation = Run(exe, "");
			Assert.Equal(Path.Combine(_Dir, "config", "AquaLinkRG Tests", "Deca Program"), dataLocation);
			string log = File.ReadAllText(Path.Combine(dataLocation, "Events.Log"));
			Assert.Contains("Deca_Program Error: Error Stack", log);
			Assert.Contains("1) System.Exception: outer", log);
			Assert.Contains("2) System.IO.IOException: inner", log);
			Assert.Contains("Dorvinex.DecaException: deca failure", log);

			// While a first instance listens, the program learns it is not first and hands its arguments over.
			var received = new List<string[]>();
			using (var first = new SingleInstance(id))
			using (var arrived = new ManualResetEventSlim())
			{
				Assert.True(first.IsFirstInstance);
				first.ArgumentsReceived += (s, e) => { received.Add(e.Args); arrived.Set(); };
				first.ListenForArgumentsFromSuccessiveInstances();
				Run(exe, "open \"two words\"");
				Assert.True(arrived.Wait(10000));
			}
			Assert.Equal(new[] { exe, "open", "two words" }, received.Single());
		}
	}
}
