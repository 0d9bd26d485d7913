using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FH2Launcher.Options;
using FH2Tests;
using Xunit;

namespace FH2Launcher.Tests
{
    /// <summary>
    /// Every test calls Launcher.Prepare before it edits the mod files or settings, so those edits
    /// apply to the run that follows. The callback is handed each form as it comes up and drives
    /// it.
    /// </summary>
    public class LauncherTests
    {
        [Fact]
        public void StartsToTheMainWindowWhichMovesWhenDraggedAndClosesOnExit()
        {
            Launcher.Prepare();
            var ui = new Ui();
            Size clientSize = Size.Empty;
            int menuButtons = 0, socialButtons = 0;
            Point moved = Point.Empty;

            int exitCode = Launcher.Run(ui, form =>
            {
                var main = (MainForm)form;
                clientSize = main.ClientSize;
                // Social buttons are left out of this count by type and counted on their own
                // below, so neither count includes the other.
                menuButtons = main.Controls.OfType<MainFormButton>().Count(b => !(b is SocialButton));
                socialButtons = main.Controls.OfType<SocialButton>().Count();

                Point start = main.Location;
                // A drag from (100, 50) to (110, 55) is a move of (10, 5), the offset the window's
                // Location is expected to change by.
                Launcher.Mouse(main, "OnMouseDown", 100, 50);
                Launcher.Mouse(main, "OnMouseMove", 110, 55);
                Launcher.Mouse(main, "OnMouseUp", 110, 55);
                moved = new Point(main.Location.X - start.X, main.Location.Y - start.Y);

                // The Exit button is the only thing that closes the window here, so exit code 0 is
                // the exit that button produces.
                Launcher.Press(Launcher.Field<MainFormButton>(main, "ButtonExit"));
                return true;
            });

            Assert.Equal(0, exitCode);
            Assert.Empty(ui.Messages);
            // The window's client area is expected to match the background image exactly.
            Assert.Equal(Properties.Resources.Background.Size, clientSize);
            Assert.Equal(4, menuButtons);
            Assert.Equal(4, socialButtons);
            Assert.Equal(new Point(10, 5), moved);
        }

        [Fact]
        public void OptionsShowTheConFilesAndOkWritesTheChangesBack()
        {
            Launcher.Prepare();
            string gameplayCon = Path.Combine(Launcher.ModDir, "fh2settings", "gameplay.con");
            // Raising the shipped 16 to 20 shows that Options reads the file rather than a
            // built-in default. If the text is not found, Replace changes nothing and the assert
            // for 20 fails.
            File.WriteAllText(gameplayCon, File.ReadAllText(gameplayCon).Replace("game.botNumber 16", "game.botNumber 20"));
            var ui = new Ui();
            int optionsOpened = 0;
            object botsShown = null, botsReopened = null;
            string launcherVersion = null;

            Launcher.Run(ui, form =>
            {
                if (form is MainForm)
                {
                    // The main window is handed over three times. The first and second times open
                    // Options, and the third closes it. The OptionsForm that arrives while the
                    // count is 1 is the first one, which edits. The one at 2 is the reopened one,
                    // which only reads back.
                    if (optionsOpened++ < 2)
                        Launcher.Press(Launcher.Field<MainFormButton>(form, "ButtonOptions"));
                    else
                        form.Close();
                }
                else if (form is OptionsForm && optionsOpened == 1)
                {
                    launcherVersion = Ui.AllControls(Launcher.Page<AboutPage>(form)).Single(c => c.Name == "LauncherVersion").Text;
                    PageBase gameplay = Launcher.Page<GameplayPage>(form);
                    botsShown = gameplay["BotNumber"];
                    // Writing 30 here and reading 30 on the reopen shows that OK saved the value
                    // before the second form loaded the files.
                    gameplay["BotNumber"] = 30;
                    gameplay["ShowInGameHelp"] = false;
                    PageBase hud = Launcher.Page<HudPage>(form);
                    hud["Crosshair"] = "Hide";
                    // The HUD hotkey: Change, then the key is captured.
                    hud["HotkeyEnabled"] = true;
                    // The HUD page is selected before Change is clicked on it.
                    Launcher.Field<ListBox>(form, "ListBoxPages").SelectedItem = hud;
                    Ui.Click(form, "Change");
                    // ProcessCmdKey is protected on Form, so it is reached through reflection with
                    // a key message for F5 addressed to the form's own window. Keys.F5 is 116, the
                    // number hud.con is expected to hold.
                    var key = Message.Create(form.Handle, 0x100, (System.IntPtr)Keys.F5, System.IntPtr.Zero);
                    typeof(Form).GetMethod("ProcessCmdKey", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                        .Invoke(form, new object[] { key, Keys.F5 });
                    Ui.Click(form, "OK");
                }
                else if (form is OptionsForm)
                {
                    botsReopened = Launcher.Page<GameplayPage>(form)["BotNumber"];
                    Ui.Click(form, "Cancel");
                }
                return true;
            });

            Assert.Empty(ui.Messages);
            // The About page text is compared in full, prefix included.
            Assert.Equal("Version of the launcher: 1.0.0", launcherVersion);
            Assert.Equal(20, botsShown);
            Assert.Equal(30, botsReopened);
            string saved = File.ReadAllText(gameplayCon);
            Assert.Contains("game.botNumber 30", saved);
            Assert.Contains("game.showIngameHelp 0", saved);
            string hudCon = File.ReadAllText(Path.Combine(Launcher.ModDir, "fh2settings", "hud.con"));
            Assert.Contains("v_show_crosshair = 0", hudCon);
            Assert.Contains("v_hud_hotkey = 116", hudCon);
        }

        [Fact]
        public void OpenScreenshotDirectoryHandsTheScreenshotsFolderToExplorer()
        {
            Launcher.Prepare();
            bool opened = false;
            Launcher.Run(new Ui(), form =>
            {
                // The first main window opens Options and the next one closes the launcher.
                if (form is MainForm && !opened)
                {
                    opened = true;
                    Launcher.Press(Launcher.Field<MainFormButton>(form, "ButtonOptions"));
                }
                else if (form is MainForm)
                    form.Close();
                else
                {
                    Launcher.Field<ListBox>(form, "ListBoxPages").SelectedItem = Launcher.Page<GameplayPage>(form);
                    Ui.Click(form, "Open Screenshot Directory");
                    Ui.Click(form, "Cancel");
                }
                return true;
            });
            string record = Path.Combine(Launcher.Game, "windows", "explorer.cmdline");
            Assert.True(Stubs.WaitForFile(record));
            Assert.Equal(Path.Combine(System.Environment.GetEnvironmentVariable("localappdata"), "Forgotten Hope 2", "Screenshots"), File.ReadAllText(record).Trim());
        }

        [Fact]
        public void OptionsRefuseWrongValuesAndAskBeforeDroppingChanges()
        {
            Launcher.Prepare();
            var ui = new Ui();
            int step = 0;

            // The step advances each time OptionsForm is handed over. After each refusal is closed
            // the form comes back, so each step is one OK attempt.
            Launcher.Run(ui, form =>
            {
                if (form is MainForm)
                {
                    if (step == 0) Launcher.Press(Launcher.Field<MainFormButton>(form, "ButtonOptions"));
                    else form.Close();
                }
                else if (form is OptionsForm)
                {
                    if (step == 0)
                    {
                        // A double quote in the clan tag is refused.
                        Launcher.Page<GameplayPage>(form)["ClanTag"] = "a\"b";
                        Ui.Click(form, "OK");
                    }
                    else if (step == 1)
                    {
                        Launcher.Page<GameplayPage>(form)["ClanTag"] = "ab";
                        Launcher.Page<VideoPage>(form)["WindowedMode"] = true;
                        // Windowed mode with an empty width is refused.
                        Launcher.Page<VideoPage>(form)["WindowWidth"] = "";
                        Ui.Click(form, "OK");
                    }
                    else if (step == 2)
                    {
                        Launcher.Page<VideoPage>(form)["WindowWidth"] = "1024";
                        Launcher.Page<UpdatePage>(form)["LimitUploadSpeed"] = true;
                        // An upload limit of 2 is refused, and the message is recognised by its
                        // KB/sec unit.
                        Launcher.Page<UpdatePage>(form)["MaxUploadSpeed"] = 2;
                        Ui.Click(form, "OK");
                    }
                    else if (step == 3)
                        form.Close();
                    step++;
                }
                else
                    // The refusals' Close, then Don't Save when asked whether to save the changes.
                    return Ui.Click(form, "Close") || Ui.Click(form, "Don't Save");
                return true;
            });

            Assert.Contains(ui.Messages, m => m.Contains("Clan tag should not contain double quotes"));
            Assert.Contains(ui.Messages, m => m.Contains("width of the window"));
            Assert.Contains(ui.Messages, m => m.Contains("KB/sec"));
            Assert.Contains(ui.Messages, m => m.Contains("Do you want to save changes?"));
            // Every OK was refused and the close dropped the changes, so the valid tag from step 1
            // never reaches the file.
            Assert.DoesNotContain("ab", File.ReadAllText(Path.Combine(Launcher.ModDir, "fh2settings", "gameplay.con")));
        }

        /// <summary>A profile folder with the game's default settings and this Profile.con.</summary>
        static void WriteProfile(string folder, string profileCon)
        {
            // Overwriting is allowed so that a folder left behind by an earlier run does not make
            // File.Copy throw.
            Directory.CreateDirectory(folder);
            foreach (string con in new[] { "Audio.con", "General.con", "Video.con" })
                File.Copy(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Battlefield 2", con), Path.Combine(folder, con), true);
            File.WriteAllText(Path.Combine(folder, "Profile.con"), profileCon);
        }

        /// <summary>Starts the launcher, closes what opens, and checks that Options came before the main window.</summary>
        static Ui StartAndSeeOptionsFirst()
        {
            var ui = new Ui();
            var forms = new System.Collections.Generic.List<string>();
            Launcher.Run(ui, form =>
            {
                forms.Add(form.GetType().Name);
                if (form is MainForm) form.Close();
                else if (!Ui.Click(form, "Close") && !Ui.Click(form, "Don't Save")) Ui.Click(form, "Cancel");
                return true;
            });
            // IndexOf returns -1 for a form never seen. The test therefore fails if Options is
            // missing, or if the main window is missing or came first. The failure message lists
            // the order of the forms.
            Assert.True(forms.IndexOf("OptionsForm") >= 0 && forms.IndexOf("OptionsForm") < forms.IndexOf("MainForm"), string.Join(", ", forms));
            return ui;
        }

        [Fact]
        public void FirstRunOrAValueOutOfRangeOpensOptionsBeforeTheMainWindow()
        {
            Launcher.Prepare(firstRun: true);
            StartAndSeeOptionsFirst();

            Launcher.Prepare();
            string gameplayCon = Path.Combine(Launcher.ModDir, "fh2settings", "gameplay.con");
            // A value of 999 bots is outside the accepted range, which opens Options at start.
            File.WriteAllText(gameplayCon, File.ReadAllText(gameplayCon).Replace("game.botNumber 16", "game.botNumber 999"));
            // A profile the game's own documents folder kept is brought in as well.
            string oldFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Forgotten Hope 2");
            // The profile has an empty online nick.
            WriteProfile(Path.Combine(oldFolder, "Profiles", "0001"), "LocalProfile.setName \"veteran\"\nLocalProfile.setGamespyNick \"\"\n");
            Ui ui;
            try { ui = StartAndSeeOptionsFirst(); }
            finally { Directory.Delete(oldFolder, true); }
            Assert.Contains(ui.Messages, m => m.Contains("Some gameplay settings had invalid values"));
            Configs.PlayerAccount veteran = Configs.PlayerAccount.Accounts.Single(a => a.Name == "veteran");
            // The copy that was brought in is stored under the Id it was given, so it is found by
            // name and removed.
            Directory.Delete(Path.Combine(FH2Common.PathHelper.FhAppDataPath, "Profiles", veteran.Id), true);
        }

        [Fact]
        public void SavingAnOnlineAccountChecksItsPasswordWithTheLoginService()
        {
            Launcher.Prepare();
            File.WriteAllText("/tmp/fh2-stubs/gamespy-logins", "gamer:goodpass\n");
            WriteProfile(Path.Combine(FH2Common.PathHelper.FhAppDataPath, "Profiles", "0002"), "LocalProfile.setName \"gamer\"\nLocalProfile.setNick \"gamer\"\nLocalProfile.setGamespyNick \"gamer\"\n");
            var ui = new Ui();
            int tries = 0;

            Launcher.Run(ui, form =>
            {
                if (form is MainForm)
                {
                    // Options for the account, then once more to save it again.
                    if (tries == 0 || tries == 2) Launcher.Press(Launcher.Field<MainFormButton>(form, "ButtonOptions"));
                    else form.Close();
                }
                else if (form is OptionsForm)
                {
                    PageBase gameplay = Launcher.Page<GameplayPage>(form);
                    gameplay["PlayerName"] = Configs.PlayerAccount.Accounts.First(a => a.Id == "0002");
                    // The post-increment means the first OptionsForm sends badpass and every later
                    // one sends goodpass. The final count of 3 is the number of OK attempts made.
                    gameplay["PlayerPassword"] = tries++ == 0 ? "badpass" : "goodpass";
                    Ui.Click(form, "OK");
                }
                else
                    return Ui.Click(form, "Close") || Ui.Click(form, "No") || Ui.Click(form, "Yes");
                return true;
            });

            Assert.Equal(3, tries);
            // Yes gave the profile the game's default controls, which map leaning: asked once.
            Assert.Single(ui.Messages, m => m.Contains("leaning controls unassigned"));
            Assert.Contains(ui.Messages, m => m.Contains("was refused") && m.Contains("The password provided is incorrect."));
            // Only the account saved with the accepted password becomes the default.
            Assert.Equal("0002", Properties.Settings.Default.DefaultPlayerAccountId);
        }
    }
}
