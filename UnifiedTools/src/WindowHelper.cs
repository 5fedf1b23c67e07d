using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace UnifiedTools
{
    /// <summary>
    /// Brings an application's main window to the front (Win32).
    /// </summary>
    public static class WindowHelper
    {
        const int SW_RESTORE = 9;

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        static extern bool IsIconic(IntPtr hWnd);

        /// <summary>Restores the process's main window if minimised and makes it the foreground window.</summary>
        public static void ForceAppForeground(Process process)
        {
            IntPtr window = process.MainWindowHandle;
            if (window == IntPtr.Zero)
                return;
            if (IsIconic(window))
                ShowWindow(window, SW_RESTORE);
            SetForegroundWindow(window);
        }

        /// <summary>Brings every running process of that name to the front; nothing happens when none runs.</summary>
        public static void BringToFrontIfExist(string processName)
        {
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                ForceAppForeground(process);
            }
        }
    }
}
