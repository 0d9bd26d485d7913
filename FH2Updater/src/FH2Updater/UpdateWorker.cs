using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using MonoTorrent;
using MonoTorrent.Client;

using FH2Common;

namespace FH2Updater
{
    /// <summary>
    /// Runs on MainForm's background worker: fetches the torrent of LatestVersion from the update
    /// server, downloads its content into the game folder, then lets the updater in bin run the
    /// post-update steps. It keeps seeding until the form asks it to stop.
    /// </summary>
    public static class UpdateWorker
    {
        public static string LatestVersion;
        /// <summary>
        /// Bytes per second; 0 is unlimited.
        /// </summary>
        public static int MaxUploadSpeed;
        /// <summary>
        /// "login\npassword", encrypted by the launcher with the key "FH2Updater.exe".
        /// </summary>
        public static string BetaAccountLoginPassword;

        static ClientEngine Engine;

        const int ProgressScale = 1000;

        public static bool Do(BackgroundWorker worker, DoWorkEventArgs e)
        {
            string title = "Updating to " + LatestVersion;

            Report(worker, new UpdateStatus("Downloading the torrent of version " + LatestVersion + "...", ServiceUrls.TorrentDownload, title, false, true));

            var webClient = new WebClient();
            if (BetaAccountLoginPassword != null)
            {
                string[] login = StrUtils.Decrypt("FH2Updater.exe", BetaAccountLoginPassword, true).Split('\n');
                webClient.Credentials = new NetworkCredential(login[0], login[1]);
            }

            PathHelper.CreateDirectoryIfNotExists(PathHelper.FhBinDirPath);
            string newTorrentPath = Path.Combine(PathHelper.FhBinDirPath, LatestVersion + ".torrent");
            if (webClient.DownloadFile(ServiceUrls.TorrentDownload + LatestVersion + ".torrent", newTorrentPath, worker) == WebClientAsyncResult.Canceled)
            {
                e.Cancel = true;
                return false;
            }
            Torrent torrent = Torrent.Load(newTorrentPath);

            // The installed version names the torrent its files came with. Moving mod.desc aside
            // marks the install unfinished until the post-update steps copy the new one in.
            string oldVersion = null;
            if (File.Exists(PathHelper.FhModDescPath))
            {
                oldVersion = ModDescReader.GetLocalVersion(PathHelper.FhModDescPath);
                PathHelper.MoveFile(PathHelper.FhModDescPath, PathHelper.FhUpdateModDescPreUpdatePath);
            }
            else if (File.Exists(PathHelper.FhUpdateModDescPreUpdatePath))
                oldVersion = ModDescReader.GetLocalVersion(PathHelper.FhUpdateModDescPreUpdatePath);
            string oldTorrentPath = (oldVersion == null) ? null : Path.Combine(PathHelper.FhBinDirPath, oldVersion + ".torrent");

            // Files in the torrent are relative to the game folder.
            Engine = new ClientEngine(new EngineSettings { MaximumUploadSpeed = MaxUploadSpeed, CreateContainingDirectory = false });
            var manager = new TorrentManager(torrent, PathHelper.BfPath, new TorrentSettings());
            Engine.Register(manager).Wait();
            manager.StartAsync().Wait();

            worker.ReportProgress(0, new UpdateContinuousProgress(0, ProgressScale));
            while (manager.State != TorrentState.Seeding)
            {
                if (manager.State == TorrentState.Error)
                    throw new Exception("The download failed.", manager.Error.Exception);
                if (worker.CancellationPending)
                {
                    manager.StopAsync().Wait();
                    e.Cancel = true;
                    return false;
                }

                string status = (manager.State == TorrentState.Hashing) ? "Checking the files..." : "Downloading the files...";
                string progress = string.Format(StrUtils.InvariantCulture, "{0:0.0}% of {1:0.0} MB", manager.Progress, torrent.Size / (1024.0 * 1024.0));
                worker.ReportProgress((int)(manager.Progress * ProgressScale / 100), new UpdateStatus(status, progress, title, false, true));
                Thread.Sleep(250);
            }

            worker.ReportProgress(ProgressScale, new UpdateMarqueeProgress());
            Report(worker, new UpdateStatus("Applying the update...", "", title, false, false));

            // The updater that just came with the new version knows its own post-update steps.
            string args = "--post-update " + PathHelper.BfPath.EscapeCommandLineArg();
            if (oldTorrentPath != null && File.Exists(oldTorrentPath) && oldTorrentPath != newTorrentPath)
                args += " " + oldTorrentPath.EscapeCommandLineArg() + " " + newTorrentPath.EscapeCommandLineArg();
            using (Process postUpdate = Process.Start(new ProcessStartInfo(PathHelper.FhUpdaterExePath, args) { WorkingDirectory = PathHelper.FhBinDirPath }))
            {
                postUpdate.WaitForExit();
                if (postUpdate.ExitCode != 0)
                    throw new Exception("The post-update steps failed.");
            }

            // A stop asked for while the steps ran still ends without playing.
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return false;
            }

            worker.ReportProgress(ProgressScale, new UpdateStopElapsedTimer());
            Report(worker, new UpdateStatus(Application.ProductName + " " + LatestVersion + " is installed.", "Seeding the update to other players until you press Play.", "Finished", true, false));

            // Once Play is enabled a cancel is how the user goes on, and the update counts as done.
            while (!worker.CancellationPending)
                Thread.Sleep(250);
            return true;
        }

        static void Report(BackgroundWorker worker, UpdateStatus status)
        {
            worker.ReportProgress(-1, status);
        }

        public static void Shutdown()
        {
            if (Engine != null)
            {
                Engine.Dispose();
                Engine = null;
            }
        }
    }
}
