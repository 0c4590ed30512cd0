/*
 * Runs stubs/instrument/instrument.py under python3 with a reply file written from the
 * constructor's arguments, and hands tests the port name the script prints plus a DecaLog in the
 * same temp folder. The constructor blocks until that first output line arrives, so Port is usable
 * as soon as the object exists. Dispose closes the script's input, waits up to five seconds for it
 * to end and then deletes the folder with the replies and logs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Dorvinex;

namespace AquaLinkRG.Tests
{
    /// <summary>
    /// Runs the instrument stand-in (stubs/instrument/instrument.py) on the given reply lines, in a
    /// temp folder of its own that also takes the logs.
    /// </summary>
    public sealed class Instrument : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "belvivex-" + Guid.NewGuid().ToString("N"));
        public readonly string Port;
        public readonly DecaLog Log;
        private readonly Process _Process;

        public Instrument(params string[] replyLines)
        {
            Directory.CreateDirectory(Dir);
            string replies = Path.Combine(Dir, "replies.txt");
            // Each line, the last one included, ends in "\n"; code page 28591 is Latin-1, so each
            // character up to U+00FF is written as one byte.
            File.WriteAllText(replies, string.Join("\n", replyLines) + "\n", Encoding.GetEncoding(28591));
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries until a folder holding
            // stubs/instrument/instrument.py is found; the trailing '/' is trimmed first so
            // GetDirectoryName drops a whole folder rather than only the slash.
            while (!File.Exists(Path.Combine(root, "stubs", "instrument", "instrument.py")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            _Process = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" \"{1}\"",
                Path.Combine(root, "stubs", "instrument", "instrument.py"), replies))
            {
                // Shell execution must be off for the standard streams to be redirected.
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // The script's first output line is the port name.
            Port = _Process.StandardOutput.ReadLine();
            Log = new DecaLog(Dir, "BelviVexTests");
        }

        public void Dispose()
        {
            // Closing its input tells the script to finish; the folder is deleted even if it has
            // not exited within 5000 ms.
            _Process.StandardInput.Close();
            _Process.WaitForExit(5000);
            Directory.Delete(Dir, true);
        }
    }
}
