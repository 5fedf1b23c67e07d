using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace ObsaVex
{
    /// <summary>
    /// Keeps the Windows firewall open for this program (the simulator link needs incoming
    /// connections): a rule named after the program allows its executable.
    /// </summary>
    public static class FirewallManager
    {
        private static string RuleName
        {
            get { return System.IO.Path.GetFileNameWithoutExtension(Application.ExecutablePath); }
        }

        private static int Netsh(string arguments, out string output)
        {
            var info = new ProcessStartInfo("netsh", arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(info))
            {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// True when the rule for this program exists and names its executable. Where the firewall
        /// cannot be asked (no netsh), there is nothing to repair and true is returned.
        /// </summary>
        public static bool CheckFirewall()
        {
            try
            {
                string output;
                int exitCode = Netsh("advfirewall firewall show rule name=\"" + RuleName + "\" verbose", out output);
                return exitCode == 0 && output.IndexOf(Application.ExecutablePath, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            catch (Exception e)
            {
                NetDataLib.Log.Error(e, "Unable to check the firewall");
                return true;
            }
        }

        /// <summary>Replaces the program's rule by one that allows its executable in.</summary>
        public static void RepairFirewall()
        {
            try
            {
                string output;
                Netsh("advfirewall firewall delete rule name=\"" + RuleName + "\"", out output);
                Netsh("advfirewall firewall add rule name=\"" + RuleName + "\" dir=in action=allow program=\"" + Application.ExecutablePath + "\" enable=yes", out output);
            }
            catch (Exception e)
            {
                NetDataLib.Log.Error(e, "Unable to repair the firewall");
            }
        }
    }
}
