/*
 * Picks the server addresses for version checks and torrent downloads. InitUrls fills both
 * candidate lists once, choosing the beta, proxy or mirror set. Each public getter probes its
 * candidates in random order and caches the first one that answers. Because the lists and choices
 * are fixed on first use, BetaTest.IsBeta and UseGameSpyProxy must be settled before any getter is
 * read. The CMP entries are fixed addresses with no probing.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace FH2Common
{
    public static class ServiceUrls
    {
        private static string[] _VersionCheckScriptUrls;
        private static string[] _TorrentDownloadUrls;

        public static bool UseGameSpyProxy { get; set; }   // Must be set externally. Affects retrieval of VersionCheckScript and TorrentDownload.

        private static string[] GetVersionCheckScriptUrls()
        {
            if(_VersionCheckScriptUrls == null)
                InitUrls();
            return _VersionCheckScriptUrls;
        }

        private static string _VersionCheckScript = null;
        public static string VersionCheckScript
        {
            get
            {
                // The probe runs only on the first read, which can block for up to 10 seconds per
                // unresponsive candidate. Later reads return the cached choice.
                return _VersionCheckScript ?? (_VersionCheckScript = GetRandomUrl(GetVersionCheckScriptUrls()));
            }
        }

        private static string[] GetTorrentDownloadUrls()
        {
            if(_TorrentDownloadUrls == null)
                InitUrls();
            return _TorrentDownloadUrls;
        }

        private static string _TorrentDownload = null;
        public static string TorrentDownload
        {
            get
            {
                return _TorrentDownload ?? (_TorrentDownload = GetRandomUrl(GetTorrentDownloadUrls()));
            }
        }

        // CMP Servers Stuff

        public static readonly Dictionary<string, string> CMPURLS = new Dictionary<string, string>
        {
            {"UPDATER", "https://dl.community.example/updater/mod_t/version.txt"},
            {"CMP", "https://dl.community.example/updater/mod_t/minimodversion.txt"},
            {"CMPT", "https://dl.community.example/updater/mod_t/tournamentversion.txt"},
            {"CMPSP", "https://dl.community.example/updater/mod_t/spversion.txt"}
        };

        /// <summary>
        /// Returns the same address as the "CMP" entry in CMPURLS. CMPUpdaterVersion below matches
        /// the "UPDATER" entry.
        /// </summary>
        public static string CMPVersion
        {
            get { return "https://dl.community.example/updater/mod_t/minimodversion.txt"; }
        }

        public static string CMPUpdaterVersion
        {
            get { return "https://dl.community.example/updater/mod_t/version.txt"; }
        }

        /// <summary>
        /// Takes the host of the first torrent candidate without probing it.
        /// </summary>
        public static string BetaHostName
        {
            get
            {
                Uri uri = new Uri(GetTorrentDownloadUrls()[0]);
                return uri.Host;
            }
        }

        /// <summary>
        /// Beta takes precedence over the proxy. Either one returns a single-entry list, which
        /// GetRandomUrl returns without any probe.
        /// </summary>
        private static void InitUrls()
        {
            if(BetaTest.IsBeta) {
                _VersionCheckScriptUrls = new string[] { "https://beta.example/torrents/latestversion.php" };
                _TorrentDownloadUrls = new string[] { "https://beta.example/torrents/" };
                return;
            }

            if(UseGameSpyProxy) {
                _VersionCheckScriptUrls = new string[] { "https://proxy.example/fh2share/latestversion.php" };
                _TorrentDownloadUrls = new string[] { "https://proxy.example/fh2share/" };
                return;
            }
                
            _VersionCheckScriptUrls = new string[] {
                "https://mirror1.example/fh2share/latestversion.php",
                "https://mirror2.example/fh2share/latestversion.php",
            };

            _TorrentDownloadUrls = new string[] {
                "https://mirror1.example/fh2share/",
                "https://mirror2.example/fh2share/",
            };
        }

        /// <summary>
        /// Candidates are tried in random order, and each one that fails is removed. If none
        /// answers, the first entry is returned anyway, so the result is never null for a non-empty
        /// array.
        /// </summary>
        private static string GetRandomUrl(string[] urls)
        {
            if(urls.Length > 1) {
                var list = new List<string>(urls);
                var rnd = new Random();
                while(list.Count > 0) {
                    int i = rnd.Next(list.Count);
                    if(UrlIsOnline(list[i]))
                        return list[i];
                    list.RemoveAt(i);
                }
            }
            return urls[0];
        }

        /// <summary>
        /// Sends a request and reads only the status code, with 10-second connect and read
        /// timeouts. An HTTP error response supplies its own status, and any other failure counts
        /// as NotFound.
        /// </summary>
        private static bool UrlIsOnline(string url)
        {
            HttpStatusCode status;
            try {
                var httpReq = (HttpWebRequest)WebRequest.Create(url);
                // SecurityProtocol is process-wide, so this also forces TLS 1.2 on every later
                // request the process makes.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                httpReq.ReadWriteTimeout = 10000;
                httpReq.Timeout = 10000;

                var httpRes = (HttpWebResponse)httpReq.GetResponse();
                status = httpRes.StatusCode;
                httpRes.Close();
            }
            catch(WebException ex) {
                if(ex.Status == WebExceptionStatus.ProtocolError && ex.Response != null)
                    status = (ex.Response as HttpWebResponse).StatusCode;
                else
                    status = HttpStatusCode.NotFound;
                ex.Response?.Close();
            }

            // For beta servers, 401 Unauthorized also counts as online.
            if(BetaTest.IsBeta)
                return status == HttpStatusCode.OK || status == HttpStatusCode.Unauthorized;
            return status == HttpStatusCode.OK;
        }
    }
}
