using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FH2Tests;

namespace FH2Launcher.Tests
{
    /// <summary>
    /// The launcher as its tests start it: from the bin folder of a stand-in game install that
    /// the tests build into, so it finds the game from its own place as it does in a real one.
    /// </summary>
    static class Launcher
    {
        public static readonly string Game = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(Stubs.Binaries)));
        public static readonly string ModDir = Path.Combine(Game, "mods", "fh2");

        static Launcher()
        {
            // The launcher's profiles go to a folder of the tests' own, with a space in its path as
            // a user's name may give it; the variables Windows sets point into it, and the
            // install's Windows programs are found on PATH.
            string localData = Path.Combine(Stubs.NewFolder(), "Local Data");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", localData);
            Environment.SetEnvironmentVariable("localappdata", localData);
            Environment.SetEnvironmentVariable("temp", Path.Combine(localData, "Temp"));
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Game, "windows") + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>
        /// Lays the game install out anew, with the updater the solution built beside the
        /// launcher, and sets the settings a user would have.
        /// </summary>
        public static void Prepare(bool firstRun = false)
        {
            Stubs.Script("stubs/game/make-game.sh", Game, "2.6.100", Path.Combine(Stubs.RepoRoot, "FH2Updater", "bin", Stubs.Configuration, "net48"));
            Properties.Settings.Default.Reset();
            Properties.Settings.Default.FirstRun = firstRun;
            // After the first run the account chosen is kept; "*" is the dummy account, no login.
            if (!firstRun) Properties.Settings.Default.DefaultPlayerAccountId = "*";
            Properties.Settings.Default.CheckForUpdatesOnStartup = false;
            Configs.Update.SetBetaAccount(Stubs.BetaLogin, Stubs.BetaPassword);
            Properties.Settings.Default.Save();
        }

        public static int Run(Ui ui, Func<Form, bool> script, params string[] args)
        {
            MethodInfo main = typeof(Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            return ui.Run(() => (int)main.Invoke(null, new object[] { args }), script);
        }

        /// <summary>Runs the launcher; the main window, if it opens, is closed, and message boxes too.</summary>
        public static int RunClosingWhatOpens(Ui ui, params string[] args)
        {
            return Run(ui, form =>
            {
                if (form is MainForm) form.Close();
                else Ui.Click(form, "Close");
                return true;
            }, args);
        }

        /// <summary>A press and release of the left mouse button at a point of the control.</summary>
        public static void Press(Control control, int x = 5, int y = 5)
        {
            Mouse(control, "OnMouseDown", x, y);
            Mouse(control, "OnMouseUp", x, y);
        }

        public static void Mouse(Control control, string handler, int x, int y)
        {
            typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        public static Options.PageBase Page<T>(Form options)
        {
            return Ui.AllControls(options).OfType<T>().Cast<Options.PageBase>().First();
        }
    }
}
