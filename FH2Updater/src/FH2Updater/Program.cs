using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using FH2Common;

namespace FH2Updater
{
    public static class Program
    {
        static string[] CommandLineArgs;
        static int CurrentArgIndex;


        /// <summary>
        /// Arguments are read in order through one shared index. A null result means they have run
        /// out.
        /// </summary>
        static string TryGetNextArg()
        {
            if (CurrentArgIndex >= CommandLineArgs.Length) return null;
            return CommandLineArgs[CurrentArgIndex++];
        }

        static string GetNextArg()
        {
            string arg = TryGetNextArg();
            if (arg == null) throw new InvalidArgsException();
            return arg;
        }

        [STAThread]
        static int Main(string[] args)
        {
            Application.ThreadException += new ThreadExceptionEventHandler(OnThreadUnhandledException);
            // CatchException sends UI thread exceptions to ThreadException instead of ending the
            // process.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnDomainUnhandledException);

            DialogBase.AppIcon = Properties.Resources.fh2;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            CommandLineArgs = args;
            CurrentArgIndex = 0;

            try
            {
                // Too few arguments or an unknown mode both throw InvalidArgsException, which ends
                // in the "launched only by" message and exit code 1.
                string firstArg = GetNextArg();

                // Supposed to be called by FH2Launcher, not by hand
                PathHelper.Init(GetNextArg());

                switch (firstArg)
                {
                    case "--update":
                        return RunUpdate(args);
                    case "--post-update":
                        return RunPostUpdate();
                    default:
                        throw new InvalidArgsException();
                }
            }
            catch (InvalidArgsException)
            {
                string message = string.Format("{0} is supposed to be launched only by {1}, not by hand.", Path.GetFileName(Application.ExecutablePath), "FH2Launcher.exe");
                Report(null, message);
                return 1;
            }
        }

        static int RunUpdate(string[] args)
        {
            // Expected order after the mode and path: version, upload speed, proxy flag, then a
            // beta login only in beta builds. Every argument left over is passed on to the
            // launcher.
            UpdateWorker.LatestVersion = GetNextArg();
            // The speed argument is multiplied by 1024. For example, 50 becomes 51200.
            UpdateWorker.MaxUploadSpeed = StrUtils.ToInt(GetNextArg()) * 1024;
            ServiceUrls.UseGameSpyProxy = StrUtils.ToInt(GetNextArg()) != 0;
            if (BetaTest.IsBeta)
                UpdateWorker.BetaAccountLoginPassword = GetNextArg();

            MainForm form = new MainForm();

            // Exit code 0 only when the form closes with OK. Cancellation, errors and a false
            // worker result all give 1.
            int result = (form.ShowDialog() == DialogResult.OK) ? 0 : 1;

            // Shutdown runs before the launcher is started, whatever the result.
            UpdateWorker.Shutdown();

            if (result == 0)
            {
                // If we're here, PathHelper.FhUpdateModDescPath actually exists
                PathHelper.DeleteFile(PathHelper.FhUpdateModDescPath);

                StringBuilder newArgs = new StringBuilder();

                while (true)
                {
                    string arg = TryGetNextArg();
                    if (arg == null) break;

                    // The leftover arguments are joined with a leading space each and escaped one
                    // by one, so values containing spaces stay single arguments.
                    newArgs.Append(' ');
                    newArgs.Append(StrUtils.EscapeCommandLineArg(arg));
                }

                ProcessStartInfo psi = new ProcessStartInfo(PathHelper.FhLauncherExePath, newArgs.ToString());
                psi.WorkingDirectory = PathHelper.FhBinDirPath;

                try
                {
                    Process launcherProcess = Process.Start(psi);
                    BringToFrontHelper.BringProcessToFront(launcherProcess);
                }
                catch (System.ComponentModel.Win32Exception e)
                {
                    // Native error 1223 is not reported and leaves the result at 0. Any other
                    // start failure is reported and gives exit code 1.
                    if (e.NativeErrorCode != 1223)
                    {
                        ReportError(null, "launching " + Path.GetFileName(PathHelper.FhLauncherExePath), e.Message);
                        result = 1;
                    }
                }
            }

            return result;
        }

        class InvalidArgsException : Exception
        {
            public InvalidArgsException()
                : base()
            {
            }
        }

        static int RunPostUpdate()
        {
            string errorMessage = null;

            try
            {
                string oldTorrentPath = TryGetNextArg();
                // With no further argument, only the fixed legacy archives are removed. The
                // literal "null" skips the file-list comparison altogether.
                if (oldTorrentPath == null)
                {
                    // Delete needless legacy files
                    string[] legacyFileNames = new string[]
                        {
                            "objects_client_textures.zip", "objects_statics_client_textures.zip", "objects_vehicles_client_textures.zip", "objects_weapons_client_textures.zip",
                            "common_client_sound_levels_1.zip", "common_client_sound_levels_2.zip", "common_client_sound_levels_3.zip", "common_client_sound_levels_4.zip", "common_client_sound_menu.zip",
                        };
                    foreach (string fileName in legacyFileNames)
                        PathHelper.CarefreeDeleteFile(Path.Combine(PathHelper.FhModDirPath, fileName));

                }
                else if (oldTorrentPath != "null")
                {
                    // A torrent that cannot be read, or lists no files, gives null, and then no
                    // files are deleted.
                    List<string> oldFiles = GetModFileList(oldTorrentPath);
                    List<string> newFiles = GetModFileList(GetNextArg());
                    DeleteObsoleteModFiles(oldFiles, newFiles);

                    PathHelper.CarefreeDeleteFile(oldTorrentPath);
                }

                PathHelper.CarefreeDeleteFile(PathHelper.FhUpdateModDescPreUpdatePath);
                PathHelper.ClearShaderCache(null);
                // The returned flag is ignored. Failures are reported inside the method and do not
                // stop the steps that follow.
                MigrateProfilesToLocalAppdata();
                // The mod description is copied last, after all other post-update steps have run.
                PathHelper.CopyFile(PathHelper.FhUpdateModDescPath, PathHelper.FhModDescPath);
            }
            catch (IOException e)
            {
                errorMessage = e.Message;
            }
            catch (UnauthorizedAccessException e)
            {
                errorMessage = e.Message;
            }

            if (errorMessage != null)
            {
                ReportError(null, "executing post-update steps", errorMessage);
                return 1;
            }

            return 0;
        }
        
        private static bool MigrateProfilesToLocalAppdata()
        {
            string errorMessage = null;
            try
            {
                string documentsDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string localAppDataDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                

                string oldProfilesDir = Path.Combine(documentsDir, "Forgotten Hope 2", "Profiles");
                string newProfilesDir = Path.Combine(localAppDataDir, "Forgotten Hope 2", "Profiles");

                
                // Nothing is copied if the old folder is missing or the new one already exists, so
                // existing profiles are never overwritten and a second run does nothing.
                if (!Directory.Exists(oldProfilesDir) || Directory.Exists(newProfilesDir))
                    return false;
                

                PathHelper.CopyFilesRecursively(oldProfilesDir, newProfilesDir);
            }
            catch (IOException e)
            {
                errorMessage = e.Message;
            }
            catch (UnauthorizedAccessException e)
            {
                errorMessage = e.Message;
            }

            if (errorMessage != null)
            {
                ReportError(null, "migrating profiles to LocalAppData", errorMessage);
                return false;
            }

            return true;
        }

        static List<string> GetModFileList(string torrentPath)
        {
            MonoTorrent.Torrent t;
            try
            {
                t = MonoTorrent.Torrent.Load(torrentPath);
            }
            catch
            {
                return null;
            }

            int count = t.Files.Count;
            if (count <= 0) return null;

            List<string> fileList = new List<string>(count);
            foreach (MonoTorrent.ITorrentFile tf in t.Files)
            {
                // Paths are normalized and lowercased so the old and new lists compare without
                // regard to case.
                string relativeFilePath = PathHelper.NormalRelativePath(tf.Path).ToLower();
                fileList.Add(relativeFilePath);
            }

            return fileList;
        }

        static void DeleteObsoleteModFiles(List<string> oldFiles, List<string> newFiles)
        {
            if (oldFiles == null) return;
            if (newFiles == null) return;

            // Only files in the old list but not in the new one are deleted. Except also drops
            // duplicate entries.
            var filesToDelete = oldFiles.Except(newFiles);
            if (filesToDelete.Count() <= 0) return;

            List<string> directoriesToDelete = new List<string>();

            foreach (string f in filesToDelete)
            {
                string filePath = Path.Combine(PathHelper.BfPath, f);
                PathHelper.CarefreeDeleteFile(filePath);

                string directoryPath = Path.GetDirectoryName(filePath);
                if (!directoriesToDelete.Contains(directoryPath))
                    directoriesToDelete.Add(directoryPath);
            }

            // Sort by directory level descending
            var sortedDirectoriesToDelete = directoriesToDelete.OrderByDescending(p => p.Count(c => (c == Path.DirectorySeparatorChar) || (c == Path.AltDirectorySeparatorChar)));

            foreach (string d in sortedDirectoriesToDelete)
            {
                // Only directories that are already empty are removed, and removal is never
                // recursive, so files that were never part of the mod stay.
                if ((Directory.Exists(d)) && (Directory.GetFileSystemEntries(d).Length == 0))
                {
                    try
                    {
                        Directory.Delete(d, false);
                    }
                    // No one cares
                    catch
                    {
                    }
                }
            }
        }

        public static void Report(Form owner, string text, CustomMessageBoxIcons iconType = CustomMessageBoxIcons.ERROR)
        {
            CustomMessageBox.Show(owner, text, iconType, "Close");
        }

        public static void ReportError(Form owner, string whileAction, string errorMessage)
        {
            Report(owner, StrUtils.FormatError(whileAction, errorMessage), CustomMessageBoxIcons.ERROR);
        }

        static void OnThreadUnhandledException(object sender, ThreadExceptionEventArgs t)
        {
            try
            {
                ProcessUnhandledException(t.Exception);
            }
            catch
            {
                // Damn, an exception in the exception handler itself. We'll die silently
                Application.Exit();
            }
        }

        static void OnDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                ProcessUnhandledException((Exception)e.ExceptionObject);
            }
            catch
            {
                // Damn, an exception in the exception handler itself. We'll die silently
                Application.Exit();
            }
        }

        static void ProcessUnhandledException(Exception ex)
        {
            // Shutdown runs before the message box, so the updater is stopped even while the error
            // is on screen.
            UpdateWorker.Shutdown();

            MessageBox.Show("An application error occurred. Please contact the mod developers with the following information:\n\nUnhandled " + ex.GetType().ToString() + " exception:\n" + ex.Message + "\n\nStack Trace:\n" + ex.StackTrace,
                                Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }
}
