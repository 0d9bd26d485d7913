/*
 * Small host checks: whether the OS version is 6.1 or newer, and whether the Mono runtime is
 * loaded, detected by the Mono.Runtime type being resolvable.
 */
using System;
using System.Windows;

namespace FH2Common
{
    public static class OS
    {
        public static bool HostIsWin7OrNewer()
        {
            try {
                // If reading the version throws InvalidOperationException, the result is treated
                // as false rather than failing.
                if(Environment.OSVersion.Version >= new Version(6,1)) // 6.1 = Win7.
                    return true;
            }
            catch(InvalidOperationException) { // mono 2.2.1
                return false;
            }

            return false;
        }

        public static bool IsRunningOnMono()
        {
            return Type.GetType("Mono.Runtime") != null;
        }
    }
}
