using System.Diagnostics;
using System.IO;
using System.Linq;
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
                // The step counts main windows. The first opens Options. Options checks for
                // updates until the first message is in, then cancels. The second main window
                // closes.
                if (form is MainForm && step++ > 0) form.Close();
                else if (form is MainForm || form is OptionsForm)
                    OpenUpdatePage(form, ui.Messages.Count == 0 ? "Check for updates" : "Cancel");
                else
                    Ui.Click(form, "Close");
                return true;
            });
            Assert.Contains(ui.Messages, m => m.Contains("Your copy of FH2 is up to date."));

            // A new version at start: Update starts the updater, which brings the new version in.
            Launcher.Prepare();
            Properties.Settings.Default.CheckForUpdatesOnStartup = true;
            Properties.Settings.Default.Save();
            // 2.6.100 was reported as up to date, while 2.6.104 is offered as new.
            Stubs.Script("stubs/servers/publish.sh", "2.6.104");
            ui = new Ui();
            try
            {
                // Update is tried on every form, and forms without that button are left alone.
                int exitCode = Launcher.Run(ui, form => Ui.Click(form, "Update"));
                Assert.Equal(0, exitCode);
                Assert.Contains(ui.Messages, m => m.Contains("New 2.6.104 version of FH2 is available."));
                string modDesc = Path.Combine(Launcher.ModDir, "mod.desc");
                System.Func<string> installed = () => File.Exists(modDesc) ? File.ReadAllText(modDesc) : "";
                // The test waits up to 300 × 100 ms = 30 s for the updater to write the new
                // mod.desc.
                for (int i = 0; i < 300 && !installed().Contains("2.6.104"); i++) Thread.Sleep(100);
                Assert.Contains("<version>2.6.104</version>", installed());
            }
            finally
            {
                System.Diagnostics.Process.Start("pkill", "-f FH2Updater.exe").WaitForExit();
            }
        }

        /// <summary>The arguments of the updater the launcher started, which is then stopped.</summary>
        static string StartedUpdater()
        {
            // The search polls for up to 30 s. An empty return makes the callers' StartsWith fail.
            for (int i = 0; i < 300; i++, Thread.Sleep(100))
            {
                var psi = new ProcessStartInfo("pgrep", "-af \"FH2Updater.exe --update\"") { UseShellExecute = false, RedirectStandardOutput = true };
                using (Process pgrep = Process.Start(psi))
                {
                    string found = pgrep.StandardOutput.ReadToEnd();
                    pgrep.WaitForExit();
                    if (!found.Contains("--update")) continue;
                    // The updater is stopped once its arguments are seen, so it does not go on and
                    // change the install the next step prepares.
                    Process.Start("pkill", "-f FH2Updater.exe").WaitForExit();
                    // The result keeps the text from --update to the end of that process's line.
                    return found.Substring(found.IndexOf("--update")).Split('\n')[0];
                }
            }
            return "";
        }

        /// <summary>
        /// The button is used only on OptionsForm. From the main window the page is only opened, so
        /// null is allowed.
        /// </summary>
        static void OpenUpdatePage(Form form, string button)
        {
            if (form is MainForm) Launcher.Press(Launcher.Field<MainFormButton>(form, "ButtonOptions"));
            else if (form is OptionsForm)
            {
                Launcher.Field<ListBox>(form, "ListBoxPages").SelectedItem = Launcher.Page<UpdatePage>(form);
                Ui.Click(form, button);
            }
        }

        [Fact]
        public void RepairAndTheOffersForABrokenInstallHandTheServerVersionToTheUpdater()
        {
            Stubs.Script("stubs/servers/publish.sh", "2.6.100");
            // The install folder and the server's version are expected first, whatever is
            // installed.
            string updaterArgs = "--update " + Launcher.Game + " 2.6.100 50 0";

            // Options' Repair: the server's version whatever the installed one, and the launcher ends.
            Launcher.Prepare();
            var ui = new Ui();
            Assert.Equal(0, Launcher.Run(ui, form => { OpenUpdatePage(form, "Repair"); return true; }));
            Assert.StartsWith(updaterArgs, StartedUpdater());

            // At start: a corrupted mod.desc offers a repair, a missing game a download.
            Launcher.Prepare();
            // A mod.desc with no version in it counts as corrupted.
            File.WriteAllText(Path.Combine(Launcher.ModDir, "mod.desc"), "<mod></mod>");
            ui = new Ui();
            Launcher.Run(ui, form => Ui.Click(form, "Repair"));
            Assert.Contains(ui.Messages, m => m.Contains("the local installation of FH2 is corrupted"));
            Assert.StartsWith(updaterArgs, StartedUpdater());

            Launcher.Prepare();
            File.Delete(Path.Combine(Launcher.Game, "ForgottenHope2.exe"));
            ui = new Ui();
            Launcher.Run(ui, form => Ui.Click(form, "Download"));
            Assert.Contains(ui.Messages, m => m.Contains("FH2 is not installed in " + Launcher.Game));
            Assert.StartsWith(updaterArgs, StartedUpdater());

            // An unfinished update (files but no mod.desc) declined: the launcher goes on to its main window.
            Launcher.Prepare();
            // Mod files with no mod.desc count as an unfinished update.
            File.WriteAllText(Path.Combine(Launcher.ModDir, "client.zip"), "");
            File.Delete(Path.Combine(Launcher.ModDir, "mod.desc"));
            ui = new Ui();
            bool mainWindow = false;
            Launcher.Run(ui, form =>
            {
                if (form is MainForm) { mainWindow = true; form.Close(); }
                else Ui.Click(form, "Cancel");
                return true;
            });
            Assert.Contains(ui.Messages, m => m.Contains("The previous update or repair has not been finished."));
            Assert.True(mainWindow);
        }

        [Fact]
        public void AFailedOrSkippedCheckIsReportedAndTheLauncherGoesOn()
        {
            Launcher.Prepare();
            Properties.Settings.Default.CheckForUpdatesOnStartup = true;
            Properties.Settings.Default.Save();
            string[] versionFiles = { "/tmp/fh2-www/fh2share/latestversion.php", "/tmp/fh2-www/torrents/latestversion.php" };
            Stubs.Script("stubs/servers/publish.sh", "2.6.100");
            // With both version files gone, the check at start finds no version.
            foreach (string file in versionFiles) File.Delete(file);

            // No version at start: a warning to ignore; a malformed one from Options: an error to close.
            var ui = new Ui();
            int step = 0;
            Launcher.Run(ui, form =>
            {
                if (form is MainForm)
                {
                    if (step++ > 0) { form.Close(); return true; }
                    // The malformed version is written only after start, so only the check made
                    // from Options reads it.
                    foreach (string file in versionFiles) File.WriteAllText(file, "2.6\n");
                    OpenUpdatePage(form, null);
                }
                else if (form is OptionsForm)
                    OpenUpdatePage(form, ui.Messages.Count < 2 ? "Check for updates" : "Cancel");
                else
                    Ui.Click(form, ui.Messages.Count < 2 ? "Ignore" : "Close");
                return true;
            });
            Assert.Equal(2, ui.Messages.Count);
            Assert.Contains("checking for updates", ui.Messages[0]);
            Assert.Contains("The version number received from the update server is invalid:\n2.6", ui.Messages[1]);

            // A check that does not answer is skipped at start.
            ui = new Ui();
            bool mainWindow = false;
            Stubs.Unanswered(() => Launcher.Run(ui, form =>
            {
                if (form is MainForm) { mainWindow = true; form.Close(); }
                else Ui.Click(form, "Skip");
                return true;
            }), versionFiles);
            Assert.True(mainWindow);
            Assert.Empty(ui.Messages);
        }

        [Fact]
        public void ARefusedBetaLoginIsReportedAndOptionsVerifyTheChangedOne()
        {
            if (!FH2Common.BetaTest.IsBeta) return;
            Launcher.Prepare();
            // A wrong password is stored before start so the check at start is refused.
            Configs.Update.SetBetaAccount(Stubs.BetaLogin, "wrong");
            Properties.Settings.Default.CheckForUpdatesOnStartup = true;
            Properties.Settings.Default.Save();
            Stubs.Script("stubs/servers/publish.sh", "2.6.100");
            var ui = new Ui();
            // The first Options attempt is still wrong and the second is right. An empty queue at
            // the end shows Options opened exactly twice.
            var passwords = new System.Collections.Generic.Queue<string>(new[] { "still wrong", Stubs.BetaPassword });
            bool mainWindow = false;
            Launcher.Run(ui, form =>
            {
                if (form is MainForm) { mainWindow = true; form.Close(); }
                else if (form is OptionsForm)
                {
                    Launcher.Page<UpdatePage>(form)["BetaPassword"] = passwords.Dequeue();
                    Ui.Click(form, "OK");
                }
                else
                    Ui.Click(form, ui.Messages.Count < 2 ? "Options" : "Cancel");
                return true;
            });
            // Refused at start, then in Options; the right password is kept and the check goes on.
            Assert.Equal(2, ui.Messages.Count(m => m.Contains("The beta account's login or password is incorrect.")));
            Assert.Empty(passwords);
            Assert.True(mainWindow);
            Assert.Equal(Stubs.BetaPassword, Configs.Update.BetaPassword);
        }

        [Fact]
        public void TheNewUpdaterOptionHandsANewVersionToTheNewUpdater()
        {
            if (!FH2Common.BetaTest.IsBeta) return;
            Launcher.Prepare();
            Properties.Settings.Default.CheckForUpdatesOnStartup = Properties.Settings.Default.UseFhUpdaterNew = true;
            Properties.Settings.Default.Save();
            Stubs.Script("stubs/servers/publish.sh", "2.6.101");
            // The updater's own folder, which the launcher copies the bin folder's programs to.
            string updaterFolder = Path.Combine(FH2Common.PathHelper.CutLastParts(System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath, 3), "updater");
            string record = Path.Combine(updaterFolder, "FH2UpdaterNew.cmdline");
            File.Delete(record);

            Assert.Equal(0, Launcher.Run(new Ui(), form => Ui.Click(form, "Update")));
            Assert.True(Stubs.WaitForFile(record));
            // The updater is given the beta login and password, encrypted, after the usual
            // arguments.
            string login = FH2Common.StrUtils.Encrypt("FH2Updater.exe", Stubs.BetaLogin + "\n" + Stubs.BetaPassword, true);
            Assert.Equal("--update " + Launcher.Game + " 2.6.101 50 0 " + login, File.ReadAllText(record).Trim());
        }

        [Fact]
        public void OptionsInstallRunAndRemoveTheCommunityMapPackTool()
        {
            Launcher.Prepare();
            Stubs.Script("stubs/servers/publish-mappack.sh");
            string tool = Path.Combine(Stubs.Binaries, "fh2-community-updater.exe");
            string ran = Path.Combine(Stubs.Binaries, "fh2-community-updater.cmdline");
            File.Delete(tool);
            File.Delete(ran);
            // Each opening of Options clicks the next button in the queue, and the last opening
            // confirms with OK. When the queue is empty, the main window closes.
            var buttons = new System.Collections.Generic.Queue<string>(new[] { "Install / Repair Community Map Pack Updater", "Run Community Map Pack Updater", "Remove Community Map Pack Updater", "OK" });
            var ui = new Ui();
            Launcher.Run(ui, form =>
            {
                if (form is MainForm)
                {
                    if (buttons.Count > 0) Launcher.Press(Launcher.Field<MainFormButton>(form, "ButtonOptions"));
                    else form.Close();
                }
                else if (form is OptionsForm)
                {
                    Launcher.Field<ListBox>(form, "ListBoxPages").SelectedItem = Launcher.Page<GameplayPage>(form);
                    if (buttons.Peek() == "Remove Community Map Pack Updater")
                        Stubs.WaitForFile(ran);
                    Ui.Click(form, buttons.Dequeue());
                }
                else
                    Ui.Click(form, "Close");
                return true;
            });
            // Running the tool adds no message, so only install and remove are listed.
            Assert.Equal(new[] { "Community Map Pack Updater was successfully updated!", "Community Map Pack Updater was successfully removed!" }, ui.Messages);
            Assert.True(File.Exists(ran));
            Assert.False(File.Exists(tool));
        }

        [Fact]
        public void CommunityMapPackChecksInstallTheToolAndRunItForWhatIsOutOfDate()
        {
            Launcher.Prepare();
            var settings = Properties.Settings.Default;
            settings.CMPEnable = true;
            // All three stored versions start at 1. The server then offers 2 for the tool and
            // minimod and 1 for the maps.
            settings.CMPUpdaterVersion = settings.CMPMinimodVersion = settings.CMPSPVersion = "1";
            settings.Save();
            // The map pack server: a newer updater tool and minimod, the same maps.
            Stubs.Script("stubs/servers/publish-mappack.sh", "2", "2", "1", "1");
            string ran = Path.Combine(Stubs.Binaries, "fh2-community-updater.cmdline");
            File.Delete(ran);
            File.Delete(Path.Combine(Stubs.Binaries, "fh2-community-updater.exe"));

            var ui = new Ui();
            Launcher.RunClosingWhatOpens(ui);

            Assert.Contains(ui.Messages, m => m.Contains("Community Map Pack Updater was successfully updated!"));
            // Only the minimod is out of date, not the singleplayer maps.
            Assert.Contains(ui.Messages, m => m.Contains("out of date") && m.Contains("CMP Minimod") && !m.Contains("CMP Singleplayer Maps"));
            Assert.True(Stubs.WaitForFile(ran));
            settings.Reload();
            Assert.Equal("2", settings.CMPUpdaterVersion);
            Assert.Equal("2", settings.CMPMinimodVersion);

            // A tool that can't be had: asked for once, and what it didn't bring stays out of date.
            settings.CMPUpdaterVersion = settings.CMPMinimodVersion = "1";
            settings.Save();
            string tool = Path.Combine(Stubs.Binaries, "fh2-community-updater.exe"), served = "/tmp/fh2-www/updater/tournament/fh2-community-updater.exe";
            File.Delete(tool);
            // Moving the served tool away makes its download fail. It is moved back in finally.
            File.Move(served, served + ".away");
            ui = new Ui();
            try
            {
                Launcher.Run(ui, form =>
                {
                    if (form is MainForm) form.Close();
                    else
                    {
                        // A launcher that keeps asking is given the tool, so that it ends.
                        if (ui.Messages.Count(m => m.Contains("not installed")) > 1) File.Copy(served + ".away", tool, true);
                        Ui.Click(form, "Close");
                    }
                    return true;
                });
            }
            finally
            {
                File.Move(served + ".away", served);
            }
            Assert.Single(ui.Messages, m => m.Contains("not installed"));
            settings.Reload();
            // Without the tool, neither stored version is raised.
            Assert.Equal("1", settings.CMPUpdaterVersion);
            Assert.Equal("1", settings.CMPMinimodVersion);
        }
    }
}
