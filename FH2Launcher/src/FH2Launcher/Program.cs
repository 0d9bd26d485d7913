/*
 * Starts the launcher. Main installs handlers for unhandled exceptions, sets the game root from
 * the launcher's own folder, and applies a language passed by an elevated restart. It then reads
 * the accounts and settings, opens the options dialog when needed, and verifies the local copy,
 * which can end the launcher for an update. A server address argument is played at once; otherwise
 * the main form runs. LauncherArgs is filled once in Main and later read by
 * GetLauncherCommandLineArgs and RestartWithAdminRights. Play saves the start-time settings and
 * then builds the game command line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms;
using FH2Common;
using FH2Launcher.Configs;
using FH2Launcher.Options;

namespace FH2Launcher
{
    public enum ConLineType
    {
        EmptyLine,
        Rem,
        MultiLineRem,
        BeginRem,
        EndRem,
        Object,
        ObjectTemplate,
        OtherCode,
        Flow,
        Deleted,
    }

    static class Program
    {
        const string SetLanguageArg = "--set-language";

        /// <summary>
        /// What the launcher was started with, less the arguments of a restart with admin rights.
        /// </summary>
        static string[] LauncherArgs;

        public static Properties.Settings Settings
        {
            get { return Properties.Settings.Default; }
        }

        [STAThread]
        static int Main(string[] args)
        {
            Application.ThreadException += new ThreadExceptionEventHandler(OnThreadUnhandledException);
            // This must run before any window is created, or WinForms throws. CatchException sends
            // UI-thread exceptions to the ThreadException handler above. The AppDomain handler
            // below covers exceptions from other threads.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnDomainUnhandledException);

            DialogBase.AppIcon = Properties.Resources.fh2;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // The launcher lives in <game>\mods\fh2\bin.
            PathHelper.Init(PathHelper.CutLastParts(PathHelper.AssemblyDirectory, 3));
            // A saved setting wins. Only when it is null does FuckRKN.IsInRussia decide whether
            // the proxy is used.
            ServiceUrls.UseGameSpyProxy = Settings.UseGameSpyProxy ?? FuckRKN.IsInRussia();

            // A restart with admin rights brings the language to set ("--set-language <name>").
            var launcherArgs = new List<string>(args);
            int setLanguageIndex = launcherArgs.IndexOf(SetLanguageArg);
            // The flag is used only when a value follows it. A trailing "--set-language" with
            // nothing after it stays in the arguments.
            if (setLanguageIndex >= 0 && setLanguageIndex + 1 < launcherArgs.Count)
            {
                I18N.SetGameLanguage(I18N.GetLanguageByEnglishName(launcherArgs[setLanguageIndex + 1]));
                // The flag and its value are removed together, so LauncherArgs[0] below is a
                // server address or other argument rather than the flag.
                launcherArgs.RemoveRange(setLanguageIndex, 2);
            }
            LauncherArgs = launcherArgs.ToArray();

            try
            {
                PlayerAccount.Init();
                PlayerAccount.ReadAccounts();

                // The same parsed gameplay con file is read by Gameplay, Video and Hud. Play later
                // passes ConfigHelper.GameplaySettingsCon to Gameplay.OnPlay when the settings are
                // saved.
                ConFile menuConfig = ConfigHelper.GameplaySettingsCon;
                Gameplay.ReadData(menuConfig);
                Video.ReadData(menuConfig);
                Audio.ReadData();
                Hud.ReadData(menuConfig, ConfigHelper.HudSettingsCon);
            }
            catch (IOException e)
            {
                ReportError(null, "reading the settings", e.Message);
                // A read failure is reported with no owner window, and the launcher exits with
                // code 1 before any form is shown.
                return 1;
            }

            // Every check runs, so each page gets its notice.
            bool needsAttention = Gameplay.NeedsUserAttention() | Video.NeedsUserAttention() | Audio.NeedsUserAttention() | Hud.NeedsUserAttention() | Update.NeedsUserAttention();
            if (Settings.FirstRun || needsAttention)
            {
                // Abort from the options dialog ends the launcher without checking for updates or
                // starting the main form.
                if (new OptionsForm(null).ShowDialog() == DialogResult.Abort)
                    return 0;
            }

            // When an update has been started, the launcher returns here instead of continuing.
            if (Update.VerifyLocalCopy(null, Update.CheckForUpdatesOnStartup) == UpdaterReturnValues.UpdateInitiated)
                return 0;

            new CMPUpdater().CheckUpdaterUpdates();

            // A server address on the command line (such as fh2://host:port) is played at once.
            if (LauncherArgs.Length > 0)
            {
                try
                {
                    // When Play returns false, it has already reported the problem, and the main
                    // form still opens.
                    if (Play(null, new GameServerAddress(null, LauncherArgs[0])))
                        return 0;
                }
                catch (GameServerAddressException e)
                {
                    // A malformed address is shown as an error, and the launcher then continues to
                    // the main form.
                    Report(null, e.Message);
                }
            }

            Application.Run(new MainForm());
            return 0;
        }

        /// <summary>
        /// The launcher's own arguments as one command line, for a launcher started again; with
        /// withRestartArgs, also those of a restart with admin rights.
        /// </summary>
        public static string GetLauncherCommandLineArgs(bool withRestartArgs)
        {
            // Each argument is escaped with EscapeCommandLineArg and then joined with spaces.
            string args = string.Join(" ", LauncherArgs.Select(a => a.EscapeCommandLineArg()));
            if (withRestartArgs && Gameplay.NeedsRestart)
                args = (args + " " + Gameplay.NeedsRestartCmdArgs).Trim();
            return args;
        }

        public static bool HasGotAdminRights()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Starts the launcher again, elevated, with its own arguments and args, and ends this one.
        /// </summary>
        public static void RestartWithAdminRights(string args)
        {
            // Trim drops the separating space when either part is empty. The "runas" verb needs
            // UseShellExecute set to true to raise the elevation prompt.
            var psi = new ProcessStartInfo(Application.ExecutablePath, (GetLauncherCommandLineArgs(false) + " " + args).Trim())
            {
                Verb = "runas",
                UseShellExecute = true,
                WorkingDirectory = PathHelper.FhBinDirPath,
            };
            try
            {
                Process.Start(psi);
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                // 1223: the user declined the elevation prompt.
                if (e.NativeErrorCode != 1223)
                    ReportError(null, "restarting " + Path.GetFileName(Application.ExecutablePath), e.Message);
                // On any failure this launcher keeps running. A declined prompt is silent, and
                // other errors are shown.
                return;
            }
            // This launcher exits only after the elevated copy has been started.
            Environment.Exit(0);
        }

        /// <summary>
        /// Saves what the settings keep for a game start, then starts the game with the default
        /// account, the video settings and the server to join, if any. True when the game started.
        /// </summary>
        public static bool Play(Form owner, GameServerAddress server)
        {
            try
            {
                // The four saves run in this order. An IOException from any of them skips the rest
                // and stops the game from starting.
                Audio.OnPlay();
                Hud.OnPlay();
                PlayerAccount.OnPlay();
                Gameplay.OnPlay(ConfigHelper.GameplaySettingsCon);
            }
            catch (IOException e)
            {
                ReportError(owner, "saving the settings", e.Message);
                return false;
            }

            var cmdLine = new StringBuilder("+menu 1 +fullscreen ");
            // Windowed mode also adds the size. For example, a 1024 by 768 window gives "+menu 1
            // +fullscreen 0 +szx 1024 +szy 768".
            cmdLine.Append(Video.WindowedMode ? "0" : "1");
            if (Video.WindowedMode)
                cmdLine.AppendFormat(" +szx {0} +szy {1}", Video.WindowWidth.ToStr(), Video.WindowHeight.ToStr());
            cmdLine.Append(" +modPath ");
            // The mod directory is passed with forward slashes instead of backslashes.
            cmdLine.Append(PathHelper.FhModDir.Replace('\\', '/'));

            // The dummy account adds no name, so the game shows its login screen.
            PlayerAccount account = Gameplay.DefaultPlayerAccount;
            if (!PlayerAccount.IsDummy(account))
            {
                cmdLine.Append(" +playerName ");
                // Online accounts use the GameSpy nick, and other accounts use their plain name.
                cmdLine.Append((account.IsOnline ? account.GameSpyNick : account.Name).EscapeCommandLineArg());
                // A password is added only for online accounts, and only when it is non-empty.
                string password = account.IsOnline ? account.GetPassword() : null;
                if (!string.IsNullOrEmpty(password))
                {
                    cmdLine.Append(" +playerPassword ");
                    cmdLine.Append(password.EscapeCommandLineArg());
                }
            }

            try
            {
                // A server address given to Play takes precedence over the beta quick settings.
                if (server != null)
                {
                    cmdLine.Append(' ');
                    cmdLine.Append(server.BfCommandLineArg);
                }
                else if (BetaTest.IsBeta && Settings.BetaQsEnable)
                {
                    // The quick settings either run a dedicated server to join or load a map.
                    if (BetaQuickSettings.svConfig != null)
                    {
                        // The server config is saved and any instance already running is killed
                        // before a new dedicated server is started. The game is then told to join
                        // that server's address.
                        BetaQuickSettings.svConfig.Save();
                        BetaQuickSettings.svConfig.KillRunningInstance();
                        ProcessStartInfo serverStart = BetaQuickSettings.svConfig.GetLaunchCmd();
                        serverStart.WorkingDirectory = PathHelper.BfPath;
                        Process.Start(serverStart);
                        cmdLine.Append(" +joinServer ");
                        cmdLine.Append(BetaQuickSettings.svConfig.GetServerIp());
                    }
                    else if (!string.IsNullOrEmpty(BetaQuickSettings.loadLevel))
                    {
                        cmdLine.Append(" +loadLevel ");
                        cmdLine.Append(BetaQuickSettings.loadLevel.EscapeCommandLineArg());
                        // Max players and AI are added only alongside a level to load.
                        if (BetaQuickSettings.maxPlayers != null)
                            cmdLine.Append(" +maxPlayers " + BetaQuickSettings.maxPlayers.Value.ToStr());
                        if (BetaQuickSettings.ai == true)
                            cmdLine.Append(" +ai 1");
                    }
                }

                // The game is started with the Battlefield folder as its working directory.
                Process.Start(new ProcessStartInfo(PathHelper.FhExePath, cmdLine.ToString()) { WorkingDirectory = PathHelper.BfPath });

                // Extra client instances are started after the main game, each with its own
                // command line from the client.
                if (BetaTest.IsBeta && Settings.BetaQsEnable && BetaQuickSettings.ExtraClients != null)
                {
                    foreach (ClientInstance client in BetaQuickSettings.ExtraClients)
                        Process.Start(new ProcessStartInfo(PathHelper.FhExePath, client.GetBf2CmdLine()) { WorkingDirectory = PathHelper.BfPath });
                }
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                // A Win32Exception from any Process.Start above lands here, including the
                // dedicated server start.
                ReportError(owner, "launching " + Path.GetFileName(PathHelper.FhExePath), e.Message);
                return false;
            }

            return true;
        }

        public static void Report(Form owner, string text, CustomMessageBoxIcons iconType = CustomMessageBoxIcons.ERROR)
        {
            // Every report uses a custom message box with a single "Close" button.
            CustomMessageBox.Show(owner, text, iconType, "Close");
        }

        public static void ReportError(Form owner, string whileAction, string errorMessage)
        {
            // FormatError combines the action that was running with the error text into one
            // message.
            Report(owner, StrUtils.FormatError(whileAction, errorMessage), CustomMessageBoxIcons.ERROR);
        }

        static void OnThreadUnhandledException(object sender, ThreadExceptionEventArgs t)
        {
            try
            {
                // ProcessUnhandledException shows a modal message box. If showing it throws, the
                // catch below closes the application.
                ProcessUnhandledException(t.Exception);
            }
            catch
            {
                // An exception in the exception handler itself ends the launcher silently.
                Application.Exit();
            }
        }

        static void OnDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // The exception object is cast to Exception, so a non-Exception object throws here
                // and falls into the catch below.
                ProcessUnhandledException((Exception)e.ExceptionObject);
            }
            catch
            {
                Application.Exit();
            }
        }

        static void ProcessUnhandledException(Exception ex)
        {
            // The text includes the exception's type, message and stack trace so that it can be
            // passed on to the mod developers.
            MessageBox.Show("An application error occurred. Please contact the mod developers with the following information:\n\nUnhandled " + ex.GetType().ToString() + " exception:\n" + ex.Message + "\n\nStack Trace:\n" + ex.StackTrace,
                                Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }
}
