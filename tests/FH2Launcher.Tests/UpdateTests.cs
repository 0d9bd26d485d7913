using System.IO;
using System.Threading;
using System.Windows.Forms;
using FH2Launcher.Options;
using FH2Tests;
using Xunit;

namespace FH2Launcher.Tests
{
    public class UpdateTests
    {
        [Fact]
        public void CheckForUpdatesSaysUpToDateOrHandsANewVersionToTheUpdater()
        {
            Launcher.Prepare();
            Properties.Settings.Default.CheckForUpdatesOnStartup = true;
            Properties.Settings.Default.Save();
            Stubs.Script("stubs/servers/publish.sh", "2.6.100");
            var ui = new Ui();
            int step = 0;
            Launcher.Run(ui, form =>
            {
                if (form is MainForm)
                {
                    if (step++ == 0) Launcher.Press(Launcher.Field<MainFormButton>(form, "ButtonOptions"));
                    else form.Close();
                }
                else if (form is OptionsForm)
                {
                    if (ui.Messages.Count == 0)
                    {
                        Launcher.Field<ListBox>(form, "ListBoxPages").SelectedItem = Launcher.Page<UpdatePage>(form);
                        Ui.Click(form, "Check for updates");
                    }
                    else
                        Ui.Click(form, "Cancel");
                }
                else
                    Ui.Click(form, "Close");
                return true;
            });
            Assert.Contains(ui.Messages, m => m.Contains("Your copy of FH2 is up to date."));

            // A new version at start: Update starts the updater, which brings the new version in.
            Launcher.Prepare();
            Properties.Settings.Default.CheckForUpdatesOnStartup = true;
            Properties.Settings.Default.Save();
            Stubs.Script("stubs/servers/publish.sh", "2.6.104");
            ui = new Ui();
            try
            {
                int exitCode = Launcher.Run(ui, form => Ui.Click(form, "Update"));
                Assert.Equal(0, exitCode);
                Assert.Contains(ui.Messages, m => m.Contains("New 2.6.104 version of FH2 is available."));
                string modDesc = Path.Combine(Launcher.ModDir, "mod.desc");
                System.Func<string> installed = () => File.Exists(modDesc) ? File.ReadAllText(modDesc) : "";
                for (int i = 0; i < 300 && !installed().Contains("2.6.104"); i++) Thread.Sleep(100);
                Assert.Contains("<version>2.6.104</version>", installed());
            }
            finally
            {
                System.Diagnostics.Process.Start("pkill", "-f FH2Updater.exe").WaitForExit();
            }
        }
    }
}
