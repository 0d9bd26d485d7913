using System;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.Collections.Generic;
using FH2Launcher;


namespace FH2Common
{
    class CMPUpdater
    {
        private WebClient myWebClient = new WebClient();

        Dictionary<string, string> versions = new Dictionary<string, string>();
        Dictionary<string, string> versiontitles = new Dictionary<string, string>()
        {
            { "UPDATER", "CMP Updater" },
            { "CMP", "CMP Minimod" },
            { "CMPT", "CMP Tournament Map" },
            { "CMPSP", "CMP Singleplayer Maps" },
        };

        /* for identifying the cmp tools */
        const string cmptool = "fh2-community-updater.exe";


        /** method that fetches latest version etc from the cmp server and checks the current version in the settings and depending on the "which"
         * returns boolean value, if current version is older than the latest. 
         * 
         * Retrieves UPDATER, CMP, CMPT, etc for the which.
         */
        public bool RequiresUpdate(string which)
        {
            if (which == null)
                return false;

            string rawtext = null;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(ServiceUrls.CMPURLS[which]);
                request.ReadWriteTimeout = 10 * 1000;
                request.Timeout = 10 * 1000;

                using (var response = (HttpWebResponse)request.GetResponse())
                using (var sr = new StreamReader(response.GetResponseStream()))
                {
                    rawtext = sr.ReadToEnd();

                    sr.Close();
                    response.Close();
                }
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    if (ex.Response != null)
                    {
                        // The below statuscode is used for further debugging beyond this, it doesn't affect the updating or server connections
                        var statusCode = (ex.Response as HttpWebResponse).StatusCode;
                        ex.Response.Close();
                    }
                }
            }

            if (rawtext == null)
                return false;

            switch (which)
            {
                case "UPDATER":
                    if (rawtext.Trim() != Program.Settings.CMPUpdaterVersion.Trim())
                    {
                        versions.Add(which, rawtext.Trim());
                        return true;
                    }
                    break;
                case "CMP":
                    if (rawtext.Trim() != Program.Settings.CMPMinimodVersion.Trim())
                    {
                        versions.Add(which, rawtext.Trim());
                        return true;
                    }
                    break;
                case "CMPT":
                    if (rawtext.Trim() != Program.Settings.CMPTournamentVersion.Trim())
                    {
                        versions.Add(which, rawtext.Trim());
                        return true;
                    }
                    break;
                case "CMPSP":
                    if (rawtext.Trim() != Program.Settings.CMPSPVersion.Trim())
                    {
                        versions.Add(which, rawtext.Trim());
                        return true;
                    }
                    break;
            }

            return false;
        }

        /* Checks if fh2-community-updater.exe FH2 root is out of date */
        public void CheckUpdaterUpdates()
        {
            bool aContentOutOfDate = false;

            if (FH2Launcher.Properties.Settings.Default.CMPEnable)
            {
                if (RequiresUpdate("UPDATER"))
                {
                    Program.Report(null, "Community Map Pack Updater is out of date, downloading newest version now!", CustomMessageBoxIcons.INFORMATION);
                    if (RepairOrInstallUpdater())
                    {
                        FH2Launcher.Properties.Settings.Default.CMPUpdaterVersion = versions["UPDATER"];
                        FH2Launcher.Properties.Settings.Default.Save();
                    }
                }

                if (RequiresUpdate("CMP"))
                {
                    aContentOutOfDate = true;
                }
                if (RequiresUpdate("CMPSP"))
                {
                    aContentOutOfDate = true;
                }
            }

            if (FH2Launcher.Properties.Settings.Default.CMPTEnable)
            {
                if (RequiresUpdate("CMPT"))
                {
                    aContentOutOfDate = true;
                }
            }

            if (!aContentOutOfDate) return;

            /**
             * Message which identifies what in the Community Map Pack is out of date
             * and then lists it to the player, this is supposed to let the player know which servers
             * are restricted towards him so he can then update it so it works again.
             */

            string aMessage = "Following Community Map Pack minimod and maps are out of date: \n";
            foreach (var version in versions)
            {
                aMessage += " - " + versiontitles[version.Key] + ", \n";
            }
            aMessage += " launching Community Map Pack Updater after clicking close!";

            Program.Report(null, aMessage, CustomMessageBoxIcons.INFORMATION);
            // Only a started updater brings the content up to date.
            if (RunUpdater())
                SetVersionsToSettings();
        }

        /** Sets all of the current cached versions to the settings. */
        public void SetVersionsToSettings()
        {
            foreach (var version in versions)
            {
                switch (version.Key)
                {
                    case "CMP":
                        FH2Launcher.Properties.Settings.Default.CMPMinimodVersion = version.Value;
                        break;
                    case "CMPT":
                        FH2Launcher.Properties.Settings.Default.CMPTournamentVersion = version.Value;
                        break;
                    case "CMPSP":
                        FH2Launcher.Properties.Settings.Default.CMPSPVersion = version.Value;
                        break;
                }
            }
            FH2Launcher.Properties.Settings.Default.Save();
        }

        /** Repairs (if existing) or installs (if not) the updater from cmp server; false when that failed */
        public bool RepairOrInstallUpdater()
        {
            try
            {
                myWebClient.DownloadFile(new Uri("https://dl.mappack.example/updater/tournament/fh2-community-updater.exe"), PathHelper.FhBinDirPath + "\\fh2-community-updater.exe");
                SetVersionsToSettings();
                Program.Report(null, "Community Map Pack Updater was successfully updated!", CustomMessageBoxIcons.INFORMATION);
            } catch (Exception ex) {
                Program.Report(null, "Community Map Pack Updater was unable to update, please contact the developers with screenshot of the following \n" + ex.ToString(), CustomMessageBoxIcons.ERROR);
                return false;
            }
            return true;
        }

        /** launches the updater separately; false when it could not be installed */
        public bool RunUpdater()
        {
            // run the updater in the background, from bin where RepairOrInstallUpdater puts it
            string cmptoolPath = Path.Combine(PathHelper.FhBinDirPath, cmptool);
            if (File.Exists(cmptoolPath))
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(cmptoolPath);
                Process myProcess = new Process
                {
                    StartInfo = startInfo
                };
                myProcess.Start();
            }
            else
            {
                /* in the event the file gets removed before running, install a new copy */
                Program.Report(null, "Community Map Pack Updater is not installed, installing", CustomMessageBoxIcons.INFORMATION);
                RepairOrInstallUpdater();
                return File.Exists(cmptoolPath) && RunUpdater();
            }
            return true;
        }

        /** removes the updater from fh2-community-updater.exe 
         * Not in use. 
         */
        public void RemoveUpdater()
        {
            try
            {
                System.IO.File.Delete(PathHelper.FhBinDirPath + "\\fh2-community-updater.exe");
                Program.Report(null, "Community Map Pack Updater was successfully removed!", CustomMessageBoxIcons.INFORMATION);
            } catch(Exception ex) {
                Program.Report(null, "Community Map Pack Updater was unable to be removed, please contact the developers with screenshot of the following \n" + ex.ToString(), CustomMessageBoxIcons.ERROR);
            }
        }
        
    }
}
