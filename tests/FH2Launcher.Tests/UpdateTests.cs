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

        [Fact]
        public void CommunityMapPackChecksInstallTheToolAndRunItForWhatIsOutOfDate()
        {
            Launcher.Prepare();
            var settings = Properties.Settings.Default;
            settings.CMPEnable = true;
            settings.CMPUpdaterVersion = settings.CMPMinimodVersion = settings.CMPSPVersion = "1";
            settings.Save();
            // The map pack server: its versions, and its updater tool, here a stand-in that
            // records that it ran.
            string www = "/tmp/fh2-www/updater";
            Directory.CreateDirectory(Path.Combine(www, "mod_t"));
            Directory.CreateDirectory(Path.Combine(www, "tournament"));
            File.WriteAllText(Path.Combine(www, "mod_t", "version.txt"), "2\n");
            File.WriteAllText(Path.Combine(www, "mod_t", "minimodversion.txt"), "2\n");
            File.WriteAllText(Path.Combine(www, "mod_t", "spversion.txt"), "1\n");
            File.Copy(Path.Combine(Stubs.Binaries, "GameStandIn.exe"), Path.Combine(www, "tournament", "fh2-community-updater.exe"), true);
            string ran = Path.Combine(Stubs.Binaries, "fh2-community-updater.cmdline");
            File.Delete(ran);
            File.Delete(Path.Combine(Stubs.Binaries, "fh2-community-updater.exe"));

            var ui = new Ui();
            Launcher.Run(ui, form =>
            {
                if (form is MainForm) form.Close();
                else Ui.Click(form, "Close");
                return true;
            });

            Assert.Contains(ui.Messages, m => m.Contains("Community Map Pack Updater was successfully updated!"));
            Assert.Contains(ui.Messages, m => m.Contains("out of date") && m.Contains("CMP Minimod") && !m.Contains("CMP Singleplayer Maps"));
            for (int i = 0; i < 100 && !File.Exists(ran); i++) Thread.Sleep(100);
            Assert.True(File.Exists(ran));
            settings.Reload();
            Assert.Equal("2", settings.CMPUpdaterVersion);
            Assert.Equal("2", settings.CMPMinimodVersion);
        }
    }
}
