using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace FH2Common
{
    public static class BringToFrontHelper
    {
        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Gives the foreground to a process this one has just started, once its window is up.
        /// Mono has no user32, so there the window manager decides.
        /// </summary>
        public static void BringProcessToFront(Process process)
        {
            if(process == null || OS.IsRunningOnMono())
                return;

            try {
                process.WaitForInputIdle(10000);
                SetForegroundWindow(process.MainWindowHandle);
            }
            catch(InvalidOperationException) { // The process has exited or has no window.
            }
        }
    }
}
