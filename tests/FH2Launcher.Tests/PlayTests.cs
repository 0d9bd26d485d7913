using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using FH2Tests;
using Xunit;

namespace FH2Launcher.Tests
{
    public class PlayTests
    {
        /// <summary>
        /// The path is built on each read, so it follows whatever Launcher.ModDir is at that
        /// moment.
        /// </summary>
        static string GameplayCon
        {
            get { return Path.Combine(Launcher.ModDir, "fh2settings", "gameplay.con"); }
        }

        /// <summary>The command line the game stand-in recorded, once it has started.</summary>
        static string GameCommandLine()
        {
            string record = Path.Combine(Launcher.Game, "ForgottenHope2.cmdline");
            return Stubs.WaitForFile(record) ? File.ReadAllText(record).Trim() : null;
        }

        [Fact]
        public void PlaySavesWhatItKeepsAndStartsTheGameWithTheAccountAndWindowThenCloses()
        {
            Launcher.Prepare();
            Properties.Settings.Default.DefaultPlayerAccountId = "0001";
            Properties.Settings.Default.Save();
            // The counter is set to 3 and expected back as 2, so one launch lowers it by one.
            // Windowed mode at 800×600 is expected on the command line as +fullscreen 0 +szx 800
            // +szy 600.
            File.WriteAllText(GameplayCon, File.ReadAllText(GameplayCon)
                .Replace("game.skipIntroMovieCounter -1", "game.skipIntroMovieCounter 3")
                .Replace("video.windowedMode 0", "video.windowedMode 1")
                .Replace("video.windowWidth 1024", "video.windowWidth 800")
                .Replace("video.windowHeight 768", "video.windowHeight 600"));
            var ui = new Ui();
            bool played = false;

            int exitCode = Launcher.Run(ui, form =>
            {
                if (form is MainForm && !played)
                {
                    played = true;
                    Launcher.Press(Launcher.Field<MainFormButton>(form, "ButtonPlay"));
                }
                return true;
            });

            Assert.Equal(0, exitCode);
            Assert.Empty(ui.Messages);
            Assert.Equal("+menu 1 +fullscreen 0 +szx 800 +szy 600 +modPath mods/fh2 +playerName Player", GameCommandLine());
            Assert.Contains("game.skipIntroMovieCounter 2", File.ReadAllText(GameplayCon));

            // Without the game the error is reported and the launcher stays.
            Launcher.Prepare();
            ui = new Ui();
            bool stayed = false;
            played = false;
            Launcher.Run(ui, form =>
            {
                if (form is MainForm && !played)
                {
                    played = true;
                    // The game is removed only after the main window is up. If it were missing at
                    // start, the launcher would offer a download instead.
                    File.Delete(Path.Combine(Launcher.Game, "ForgottenHope2.exe"));
                    Launcher.Press(Launcher.Field<MainFormButton>(form, "ButtonPlay"));
                }
                else if (form is MainForm)
                {
                    stayed = true;
                    form.Close();
                }
                else
                    Ui.Click(form, "Close");
                return true;
            });
            Assert.True(stayed);
            Assert.Contains(ui.Messages, m => m.Contains("An error occurred while launching ForgottenHope2.exe"));
        }

        [Fact]
        public void AServerAddressOnTheCommandLineIsResolvedAndPlayed()
        {
            Launcher.Prepare();
            var ui = new Ui();
            // localhost is expected to resolve to 127.0.0.1. With no port in the address, the game
            // is given 16567.
            Assert.Equal(0, Launcher.RunClosingWhatOpens(ui, "fh2://localhost"));
            Assert.Empty(ui.Messages);
            Assert.EndsWith("+joinServer 127.0.0.1 +port 16567", GameCommandLine());

            Launcher.Prepare();
            ui = new Ui();
            // A name under .invalid never resolves, so the game must not start at all.
            Launcher.RunClosingWhatOpens(ui, "fh2://no-such-host.invalid:1234");
            Assert.Null(GameCommandLine());
            Assert.Contains(ui.Messages, m => m.Contains("\"no-such-host.invalid\" is not a valid server address."));
        }
    
        /// <summary>
        /// Plays from the beta quick settings with a dedicated server on this host, for a conquest
        /// game of test_map for 16, with one extra client if asked.
        /// </summary>
        static Ui PlayWithADedicatedServer(string serverHost, bool extraClient)
        {
            Launcher.Prepare();
            var settings = Properties.Settings.Default;
            // The chained assignment turns on all three switches together.
            settings.BetaQsEnable = settings.BetaQsCreateLocal = settings.BetaQsRunDedi = true;
            settings.BetaQsGameMode = (int)GameModes.Conquest;
            settings.BetaQsMapName = "test_map";
            settings.BetaQsMapSize = 16;
            settings.BetaQsServerHost = serverHost;
            settings.Save();
            var ui = new Ui();
            bool played = false;
            Launcher.Run(ui, form =>
            {
                if (form is MainForm && !played)
                {
                    played = true;
                    var panel = Launcher.Field<BetaQuickSettings>(form, "betaQuickSettings");
                    if (extraClient) Launcher.Field<Button>(panel, "addInstanceButton").PerformClick();
                    Launcher.Press(Launcher.Field<MainFormButton>(form, "ButtonPlay"));
                }
                else
                    Ui.Click(form, "Close");
                return true;
            });
            return ui;
        }

        [Fact]
        public void BetaQuickSettingsRunADedicatedServerAndJoinItWithExtraClients()
        {
            // Outside a beta build these tests return at once and count as passed.
            if (!FH2Common.BetaTest.IsBeta) return;
            try
            {
                Ui ui = PlayWithADedicatedServer("Windows", true);

                Assert.Empty(ui.Messages);
                string game = GameCommandLine();
                Assert.Contains("+joinServer 127.0.0.1", game);
                // The test waits up to 100 × 100 ms = 10 s for the second client's line.
                for (int i = 0; i < 100 && File.ReadAllLines(Path.Combine(Launcher.Game, "ForgottenHope2.cmdline")).Length < 2; i++) Thread.Sleep(100);
                Assert.Contains("+multi 1", File.ReadAllText(Path.Combine(Launcher.Game, "ForgottenHope2.cmdline")));
                string serverRecord = Path.Combine(Launcher.Game, "fh2_w32ded.cmdline");
                Stubs.WaitForFile(serverRecord);
                string server = File.ReadAllText(serverRecord);
                Assert.Contains("+config", server);
                Assert.Contains("beta_serversettings.con", server);
                Assert.Contains("+mapList", server);
                Assert.Contains("test_map", File.ReadAllText(Path.Combine(Launcher.ModDir, "fh2settings", "beta_maplist.con")));
            }
            finally
            {
                System.Diagnostics.Process.Start("pkill", "-f fh2_w32ded.exe").WaitForExit();
            }
        }

        [Fact]
        public void BetaQuickSettingsRunTheServerInAWslDistributionAndJoinIt()
        {
            if (!FH2Common.BetaTest.IsBeta) return;
            // Where the distribution finds the server's files: this machine's /tmp.
            string[] copies = { "/tmp/beta_serversettings.con", "/tmp/beta_maplist.con" };
            // Old copies are removed so the asserts read only what this run wrote.
            foreach (string copy in copies) File.Delete(copy);
            Ui ui = PlayWithADedicatedServer("Debian", false);

            Assert.Empty(ui.Messages);
            string game = GameCommandLine();
            string server = Path.Combine(Launcher.Game, "start-fh2.cmdline");
            Assert.True(Stubs.WaitForFile(server));
            Assert.Equal("+config /tmp/beta_serversettings.con +mapList /tmp/beta_maplist.con", File.ReadAllText(server).Trim());
            Assert.Contains("sv.maxPlayers 16", File.ReadAllText(copies[0]));
            Assert.Contains("mapList.append test_map gpm_cq 16", File.ReadAllText(copies[1]));
            // The client is expected to join this machine's first address as listed by hostname
            // -I, not 127.0.0.1.
            var psi = new System.Diagnostics.ProcessStartInfo("hostname", "-I") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var hostname = System.Diagnostics.Process.Start(psi))
                Assert.EndsWith("+joinServer " + hostname.StandardOutput.ReadToEnd().Split(' ')[0], game);
        }

        [Fact]
        public void BetaQuickSettingsChosenOnTheMainWindowAreKept()
        {
            if (!FH2Common.BetaTest.IsBeta) return;
            Launcher.Prepare();
            var settings = Properties.Settings.Default;
            settings.BetaQsEnable = settings.BetaQsCreateLocal = true;
            settings.Save();
            int step = 0;
            // A map chosen on the panel, then Options cancelled, then the launcher closed.
            Launcher.Run(new Ui(), form =>
            {
                if (form is Options.OptionsForm) return Ui.Click(form, "Cancel");
                if (!(form is MainForm)) return Ui.Click(form, "Close");
                // The first main window picks the map and opens Options. The next one closes the
                // launcher.
                if (step++ > 0) form.Close();
                else
                {
                    var maps = Launcher.Field<ComboBox>(Launcher.Field<BetaQuickSettings>(form, "betaQuickSettings"), "mapComboBox");
                    // The first map of size 32 is picked, so a kept choice shows up as
                    // BetaQsMapSize 32 even though Options was cancelled.
                    maps.SelectedItem = maps.Items.Cast<MapListItem>().First(m => m.Size == 32);
                    Launcher.Press(Launcher.Field<MainFormButton>(form, "ButtonOptions"));
                }
                return true;
            });
            // Reload drops the in-memory values, so only what the launcher saved is checked.
            settings.Reload();
            Assert.Equal(32, settings.BetaQsMapSize);
        }

        [Fact]
        public void TheLauncherRestartedForALanguageWritesWhatTheGameReads()
        {
            Launcher.Prepare();
            var ui = new Ui();
            Launcher.RunClosingWhatOpens(ui, "--set-language", "German");
            const string gameKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Electronic Arts\EA Games\Battlefield 2";
            Assert.Equal("german", Microsoft.Win32.Registry.GetValue(gameKey, "Language", null));
            Assert.Equal("de", Microsoft.Win32.Registry.GetValue(gameKey, "Locale", null));
            Launcher.RunClosingWhatOpens(ui, "--set-language", "Chinese (Simplified)");
            Assert.Equal("chinese (simplified)", Microsoft.Win32.Registry.GetValue(gameKey, "Language", null));
            Assert.Equal("zh_TW", Microsoft.Win32.Registry.GetValue(gameKey, "Locale", null));
        }

        /// <summary>Opens the server list on the main window and hands it to look, once it has read.</summary>
        static void WithServerList(Ui ui, System.Func<UcServerView, bool> look)
        {
            bool opened = false, done = false;
            Launcher.Run(ui, form =>
            {
                if (!(form is MainForm))
                    return Ui.Click(form, "Close");
                if (!opened)
                {
                    opened = true;
                    Launcher.Press(Launcher.Field<MainFormButton>(form, "ButtonServers"));
                }
                else if (done)
                    form.Close();
                else
                    done = look(Launcher.Field<UcServerView>(form, "ucServerView"));
                return true;
            });
        }

        [Fact]
        public void TheServerListShowsWhatTheListServiceHoldsAndJoinsTheChosenServer()
        {
            Launcher.Prepare();
            const string list = "/tmp/fh2-www/fh2/serverlist.txt";
            Directory.CreateDirectory(Path.GetDirectoryName(list));
            // Each line is a tab-separated name and address:port. Port 16570 is expected as +port.
            File.WriteAllText(list, "Test server\t127.0.0.1:16570\n");
            var ui = new Ui();
            int shown = 0;
            WithServerList(ui, view =>
            {
                var servers = Launcher.Field<ListView>(view, "ListServers");
                // The list fills in after the view opens, so an empty list means wait and try
                // again.
                if (servers.Items.Count == 0) return false;
                shown = servers.Items.Count;
                servers.Items[0].Selected = true;
                Ui.Click(view.FindForm(), "Join");
                return true;
            });
            Assert.Equal(1, shown);
            Assert.EndsWith("+joinServer 127.0.0.1 +port 16570", GameCommandLine());

            // Without the list the view says so.
            File.Delete(list);
            Launcher.Prepare();
            string status = null;
            WithServerList(new Ui(), view =>
            {
                status = Launcher.Field<Label>(view, "LabelStatus").Text;
                // Any status other than this message keeps waiting.
                return status.StartsWith("The server list could not be read");
            });
            Assert.StartsWith("The server list could not be read", status);
        }
    }
}
