/*
 * Removes a ClickOnce-deployed application for the current user. Main first deletes its desktop
 * and start-menu shortcuts, then looks up the app's uninstall command in the per-user registry and
 * runs it through rundll32. That command opens a maintenance dialog, so the code polls for the
 * dialog's window and answers it with simulated keystrokes. Each failure is caught and ignored, so
 * a missing shortcut still lets the uninstall step run.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;



namespace ClickOnceUninstaller
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                UninstallClickOnceDeployedApp.RemoveLinks("AquaLink RG");
                UninstallClickOnceDeployedApp.Uninstall("AquaLink RG");
            }
            catch (Exception)
            {

            }
        }
    }

    public static class UninstallClickOnceDeployedApp
    {

        [DllImport("user32.dll")]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        internal static void RemoveLinks(string programName)
        {
            try
            {
                string desktopFolder = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)).FullName; // just for user

                // File.Delete does not throw when the shortcut is absent, so a second run is
                // harmless. The desktop goes first: where no start-menu folder is found, the
                // DirectoryInfo below throws.
                System.IO.File.Delete(System.IO.Path.Combine(desktopFolder, String.Format("{0}.APPREF-MS", programName)));
                string startFolder = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Programs)).FullName; // just for user
                // The start-menu shortcut is expected in a named subfolder of Programs, not
                // directly in it.
                System.IO.File.Delete(System.IO.Path.Combine(startFolder, String.Format(@"Dorvinex\{0}.APPREF-MS", programName)));

            }
            catch (Exception)
            {

            }
        }


        internal static void Uninstall(string programName)
        {
            try
            {
                string cmd = GetUninstallString(programName);

                if (cmd != null)
                {
                    // Cuts "rundll32.exe" plus one space from the front of the stored command, so
                    // "rundll32.exe X" starts rundll32 with argument "X"; a shorter string throws
                    // and is swallowed below.
                    Process.Start("rundll32.exe", cmd.Substring("rundll32.exe".Length + 1));

                    // Process.Start does not wait for the command to finish, so the dialog is
                    // answered while it is still opening.
                    RespondToClickOnceRemovalDialog(programName);
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns the UninstallString of the first subkey whose DisplayName exactly equals the
        /// given name, or null when the Uninstall key is missing or nothing matches.
        /// </summary>
        private static string GetUninstallString(string appDisplayName)
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
            if (rk == null) return null;

            string[] skNames = rk.GetSubKeyNames();
            string uninstallString = null;

            foreach (string sk in skNames)
            {
                RegistryKey aKey = rk.OpenSubKey(sk);
                // Any subkey that cannot be opened ends the whole search with null.
                if (aKey == null) { rk.Close(); return null; }

                string displayName = (string)aKey.GetValue("DisplayName");
                if (displayName != null && displayName == appDisplayName)
                {
                    uninstallString = (string)aKey.GetValue("UninstallString");
                    aKey.Close();
                    break;
                }
                aKey.Close();
            }

            rk.Close();
            return uninstallString;
        }

        public static void RespondToClickOnceRemovalDialog(string programName)
        {
            //Increase waiting time according to your own needs
            IntPtr parent = IntPtr.Zero;
            int i = 0;
            // Checks every 500 ms, at most 60 times, so about 30 seconds, for a window titled with
            // the name plus " Maintenance".
            while (i < 60 && parent == IntPtr.Zero)
            {
                System.Threading.Thread.Sleep(500);
                parent = FindWindow(null, programName + " Maintenance");
                i++;
            }

            if (parent != IntPtr.Zero)
            {
                SetForegroundWindow(parent);

                // Shift+Tab moves focus back one control before Enter activates it.
                System.Windows.Forms.SendKeys.SendWait("+{TAB}");
                System.Windows.Forms.SendKeys.SendWait("{ENTER}");
                System.Windows.Forms.SendKeys.Flush();
            }
        }
    }
}
