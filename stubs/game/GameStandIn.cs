// Stand-in for the game and its dedicated servers (ForgottenHope2.exe, fh2_w32ded.exe,
// openfh2_w32ded.exe), and for the beta's new updater (FH2UpdaterNew.exe), a separate program,
// which are not rebuilt: it records the command line it was started with in
// <its own name>.cmdline beside itself, one line a start, and ends. A dedicated server stays until
// it is stopped, as the real one would.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

static class GameStandIn
{
    static void Main(string[] args)
    {
        string exePath = Assembly.GetEntryAssembly().Location;
        string record = Path.Combine(Path.GetDirectoryName(exePath), Path.GetFileNameWithoutExtension(exePath) + ".cmdline");
        File.AppendAllText(record, string.Join(" ", args.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a)) + Environment.NewLine);
        if (exePath.EndsWith("_w32ded.exe", StringComparison.OrdinalIgnoreCase))
            Thread.Sleep(Timeout.Infinite);
    }
}
