using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FH2Common;
using FH2Tests;
using Xunit;

namespace FH2Updater.Tests
{
    public class UpdaterTests
    {
        const string BetaLogin = Stubs.BetaLogin, BetaPassword = Stubs.BetaPassword;

        static int RunUpdater(Ui ui, Func<Form, bool> script, params string[] args)
        {
            // Main keeps paths in statics, so each run starts from reset statics; otherwise the
            // game folder of an earlier run would carry over.
            Stubs.ResetStatics(typeof(PathHelper));
            MethodInfo main = typeof(Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            // The args array is wrapped in an object[] so that it goes to Main as its single
            // parameter rather than being spread into several. Main's return value is the exit
            // code.
            return ui.Run(() => (int)main.Invoke(null, new object[] { args }), script);
        }

        /// <summary>--update with its arguments; a beta build passes the beta login after the proxy flag.</summary>
        static string[] UpdateArgs(string game, string version, string login, params string[] launcherArgs)
        {
            var args = new System.Collections.Generic.List<string> { "--update", game, version, "50", "0" };
            if (BetaTest.IsBeta)
            {
                // The third argument to Encrypt is passed as it stands. The login and password are
                // joined by a newline before encryption.
                MethodInfo encrypt = typeof(PathHelper).Assembly.GetType("FH2Common.StrUtils").GetMethod("Encrypt");
                args.Add((string)encrypt.Invoke(null, new object[] { "FH2Updater.exe", login + "\n" + BetaPassword, true }));
            }
            // Launcher arguments always come last, after the optional beta credential.
            args.AddRange(launcherArgs);
            return args.ToArray();
        }

        [Fact]
        public void UpdateDownloadsAppliesAndPlayStartsTheLauncherWithItsArguments()
        {
            string game = Stubs.MakeGame("2.6.100");
            string bin = Path.Combine(game, "mods", "fh2", "bin");
            // The installed version came with its torrent; one of its folders is gone from the new one.
            string oldContent = Stubs.Files("mods/fh2/obsolete/old.txt", "old", "mods/fh2/kept.txt", "kept", "mods/fh2/bin/mod.desc", Stubs.ModDesc("2.6.100"));
            Stubs.Script("stubs/servers/maketorrent.py", oldContent, Path.Combine(bin, "2.6.100.torrent"), "https://mirror1.example/unused/");
            Directory.CreateDirectory(Path.Combine(game, "mods", "fh2", "obsolete"));
            File.WriteAllText(Path.Combine(game, "mods", "fh2", "obsolete", "old.txt"), "old");
            string newContent = Stubs.Files("mods/fh2/kept.txt", "kept", "mods/fh2/levels/new.txt", "new level", "mods/fh2/bin/mod.desc", Stubs.ModDesc("2.6.101"));
            Stubs.Script("stubs/servers/publish.sh", "2.6.101", newContent);
            File.Copy(Path.Combine(Stubs.Binaries, "GameStandIn.exe"), Path.Combine(bin, "FH2Launcher.exe"));

            var ui = new Ui();
            int exitCode = RunUpdater(ui, form => Ui.Click(form, "Play") || Ui.Click(form, "Close"), UpdateArgs(game, "2.6.101", BetaLogin, "fh2://host.example:16567", "two words"));

            Assert.Empty(ui.Messages);
            Assert.Equal(0, exitCode);
            Assert.Equal("new level", File.ReadAllText(Path.Combine(game, "mods", "fh2", "levels", "new.txt")));
            Assert.True(File.Exists(Path.Combine(game, "mods", "fh2", "kept.txt")));
            // The obsolete folder goes because it is absent from the new torrent.
            Assert.False(Directory.Exists(Path.Combine(game, "mods", "fh2", "obsolete")));
            Assert.Contains("<version>2.6.101</version>", File.ReadAllText(Path.Combine(game, "mods", "fh2", "mod.desc")));
            Assert.False(File.Exists(Path.Combine(bin, "mod.desc")));
            Assert.False(File.Exists(Path.Combine(bin, "mod.desc.pre_update")));
            Assert.False(File.Exists(Path.Combine(bin, "2.6.100.torrent")));
            string record = Path.Combine(bin, "FH2Launcher.cmdline");
            // The launcher runs as a separate process, so the record may appear only after Main
            // returns.
            Stubs.WaitForFile(record);
            // An argument containing a space is quoted again when it is passed on to the launcher.
            Assert.Equal("fh2://host.example:16567 \"two words\"", File.ReadAllText(record).Trim());
        }

        [Fact]
        public void StopAsksFirstAndEndsWithoutStartingTheLauncher()
        {
            string game = Stubs.MakeGame("2.6.100");
            var ui = new Ui();
            int exitCode = 0;
            // Stop in the main window while the torrent is on its way, then Stop again to confirm.
            Stubs.Unanswered(() => exitCode = RunUpdater(ui, form => Ui.Click(form, "Stop"), UpdateArgs(game, "2.6.102", BetaLogin)),
                "/tmp/fh2-www/fh2share/2.6.102.torrent", "/tmp/fh2-www/torrents/2.6.102.torrent");

            Assert.Equal(1, exitCode);
            Assert.Contains(ui.Messages, m => m.Contains("Do you want to stop the updating process?"));
        }

        [Fact]
        public void AMissingTorrentOrARefusedBetaLoginIsReportedAndExitsOne()
        {
            string game = Stubs.MakeGame("2.6.100");
            var ui = new Ui();
            // 9.9.9 is never published, so fetching its torrent gives 404.
            int exitCode = RunUpdater(ui, form => Ui.Click(form, "Close"), UpdateArgs(game, "9.9.9", BetaLogin));
            Assert.Equal(1, exitCode);
            Assert.Contains(ui.Messages, m => m.Contains("An error occurred while updating") && m.Contains("404"));

            if (BetaTest.IsBeta)
            {
                Stubs.Script("stubs/servers/publish.sh", "2.6.103");
                ui = new Ui();
                // 2.6.103 is published first, so that the only reason for the failure is the wrong
                // login and not a missing torrent.
                exitCode = RunUpdater(ui, form => Ui.Click(form, "Close"), UpdateArgs(game, "2.6.103", "intruder"));
                Assert.Equal(1, exitCode);
                Assert.Contains(ui.Messages, m => m.Contains("401"));
            }
        }

        [Fact]
        public void PostUpdateDeletesWhatTheNewVersionDroppedAndFinishesTheInstall()
        {
            // Mono reads the documents folder once, at its start; the local data folder it reads anew.
            string appData = Stubs.NewFolder();
            // This points the local data folder at a temporary folder for the Mono runtime.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", appData);
            string oldProfiles = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Forgotten Hope 2");
            // The documents folder is the real one, so the test refuses to go on if the profiles
            // folder already exists. The finally block later deletes it.
            Assert.False(Directory.Exists(oldProfiles));
            string profile = Path.Combine(oldProfiles, "Profiles", "0001", "Profile.con");
            Directory.CreateDirectory(Path.GetDirectoryName(profile));
            File.WriteAllText(profile, "LocalProfile.setName \"player\"");
            string shaderCache = Path.Combine(appData, "Forgotten Hope 2", "mods", "bf2", "cache", "shaders");
            Directory.CreateDirectory(shaderCache);

            string game = Stubs.MakeGame("2.6.100");
            string mod = Path.Combine(game, "mods", "fh2"), bin = Path.Combine(mod, "bin");
            string oldTorrent = Path.Combine(bin, "2.6.100.torrent"), newTorrent = Path.Combine(bin, "2.6.101.torrent");
            Stubs.Script("stubs/servers/maketorrent.py", Stubs.Files("mods/fh2/gone/a.txt", "a", "mods/fh2/mixed/b.txt", "b", "mods/fh2/both.txt", "c"), oldTorrent, "https://mirror1.example/unused/");
            Stubs.Script("stubs/servers/maketorrent.py", Stubs.Files("mods/fh2/both.txt", "c"), newTorrent, "https://mirror1.example/unused/");
            // users_own.txt is in neither torrent, so it must survive the cleanup, and the mixed
            // folder with it.
            foreach (string file in new[] { "gone/a.txt", "mixed/b.txt", "mixed/users_own.txt", "both.txt" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(mod, file)));
                File.WriteAllText(Path.Combine(mod, file), "x");
            }
            // This recreates what an update leaves behind: the old mod.desc backed up in bin, and
            // the new one next to it.
            File.Move(Path.Combine(mod, "mod.desc"), Path.Combine(bin, "mod.desc.pre_update"));
            File.WriteAllText(Path.Combine(bin, "mod.desc"), Stubs.ModDesc("2.6.101"));

            var ui = new Ui();
            try
            {
                Assert.Equal(0, RunUpdater(ui, form => Ui.Click(form, "Close"), "--post-update", game, oldTorrent, newTorrent));
            }
            finally
            {
                Directory.Delete(oldProfiles, true);
            }

            Assert.Empty(ui.Messages);
            Assert.False(Directory.Exists(Path.Combine(mod, "gone")));
            Assert.False(File.Exists(Path.Combine(mod, "mixed", "b.txt")));
            Assert.True(File.Exists(Path.Combine(mod, "mixed", "users_own.txt")));
            Assert.True(File.Exists(Path.Combine(mod, "both.txt")));
            Assert.False(File.Exists(oldTorrent));
            Assert.False(File.Exists(Path.Combine(bin, "mod.desc.pre_update")));
            // The shader cache is cleared, and the profiles move into the local data folder.
            Assert.False(Directory.Exists(shaderCache));
            Assert.True(File.Exists(Path.Combine(appData, "Forgotten Hope 2", "Profiles", "0001", "Profile.con")));
            Assert.Contains("<version>2.6.101</version>", File.ReadAllText(Path.Combine(mod, "mod.desc")));

            // Without torrents the archives that older versions left behind go.
            File.WriteAllText(Path.Combine(mod, "objects_client_textures.zip"), "legacy");
            Assert.Equal(0, RunUpdater(ui, form => Ui.Click(form, "Close"), "--post-update", game));
            Assert.False(File.Exists(Path.Combine(mod, "objects_client_textures.zip")));
        }

        [Theory]
        [InlineData("")]
        [InlineData("--unknown /tmp")]
        public void WithoutItsArgumentsItSaysItIsLaunchedOnlyByTheLauncher(string args)
        {
            var ui = new Ui();
            // RemoveEmptyEntries turns "" into zero arguments instead of one empty argument.
            Assert.Equal(1, RunUpdater(ui, form => Ui.Click(form, "Close"), args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)));
            Assert.Contains(ui.Messages, m => m.Contains("is supposed to be launched only by FH2Launcher.exe"));
        }
    }
}
