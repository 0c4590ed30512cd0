/*
 * Runs ClickOnceUninstaller.exe under mono as a separate process, with a rundll32 folder from the
 * test output first on PATH, a log file named in RUNDLL32_LOG and the desktop folder pointed at a
 * temporary directory. Without an uninstall registry entry, the program must delete only the
 * "AquaLink RG" shortcut and start nothing, so no log appears. With the entry written, the log
 * must hold exactly the arguments after "rundll32.exe" in its UninstallString. Registry keys the
 * test makes and the temporary folder are removed afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace AquaLinkRG.Tests
{
    public class UninstallerTests
    {
        const string Entry = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\AquaLinkRG.Tests";
        const string Arguments = "dfshim.dll,ShArpMaintain AquaLink RG.application, Culture=neutral, PublicKeyToken=0123456789abcdef, processorArchitecture=msil";

        [Fact]
        public void RemovesTheDesktopShortcutAndStartsRundll32OnlyWhenTheEntryExists()
        {
            string dir = Path.Combine(Path.GetTempPath(), "AquaLinkRG.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string log = Path.Combine(dir, "rundll32.log");
            string shortcut = Path.Combine(dir, "AquaLink RG.APPREF-MS"), other = Path.Combine(dir, "Other.APPREF-MS");
            File.WriteAllText(shortcut, "");
            File.WriteAllText(other, "");

            // Mono keeps the registry in files per user: delete a leftover entry, and afterwards
            // the first key on the entry's path that the test creates.
            Registry.CurrentUser.DeleteSubKeyTree(Entry, false);
            // The loop finds the shortest part of the entry's path that does not exist yet; the
            // entry was just deleted, so at the latest the full path ends it.
            string[] names = Entry.Split('\\');
            string created = null;
            for (int n = 1; created == null; n++)
            {
                string part = String.Join(@"\", names, 0, n);
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(part))
                    if (key == null) created = part;
            }

            try
            {
                // This first run happens before the entry exists.
                RunUninstaller(log);
                Assert.False(File.Exists(log));
                Assert.False(File.Exists(shortcut));
                Assert.True(File.Exists(other));

                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Entry))
                {
                    key.SetValue("DisplayName", "AquaLink RG");
                    key.SetValue("UninstallString", "rundll32.exe " + Arguments);
                    key.Flush();
                }
                // No removal dialog ever appears here, so the program waits its 30 seconds for it.
                RunUninstaller(log);
                Assert.Equal(new[] { Arguments }, File.ReadAllLines(log));
            }
            finally
            {
                // Deleting the first missing key removes every key the test made and none that
                // existed before it.
                Registry.CurrentUser.DeleteSubKeyTree(created, false);
                Directory.Delete(dir, true);
            }
        }

        static void RunUninstaller(string log)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "ClickOnceUninstaller.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // Putting the bin rundll32 folder first on PATH makes it the rundll32 found.
            start.EnvironmentVariables["PATH"] = Path.Combine(bin, "rundll32") + Path.PathSeparator + start.EnvironmentVariables["PATH"];
            start.EnvironmentVariables["RUNDLL32_LOG"] = log;
            start.EnvironmentVariables["XDG_DESKTOP_DIR"] = Path.GetDirectoryName(log);
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                // The 60-second limit leaves room for the program's 30-second wait.
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
                Assert.Equal("", output);
            }
        }
    }
}
