// Stand-in for the MonoTorrent package's client, which no package registry serves here. A torrent
// engine would outgrow its callers, so this one has no peers: it checks the files already on disk
// against the torrent's piece hashes and fetches the files that fail from the torrent's web seed
// (its url-list, BEP 19) over http(s). With no peers nothing is uploaded, whatever the limit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace MonoTorrent.Client
{
    public enum TorrentState
    {
        Stopped,
        Hashing,
        Downloading,
        Seeding,
        Error,
    }

    public class EngineSettings
    {
        /// <summary>Bytes per second; 0 is unlimited.</summary>
        public int MaximumUploadSpeed { get; set; }

        /// <summary>Whether a multi-file torrent's files go into a folder named after the torrent.</summary>
        public bool CreateContainingDirectory { get; set; } = true;
    }

    public class TorrentSettings
    {
    }

    public class Error
    {
        public Exception Exception { get; private set; }

        public Error(Exception exception)
        {
            Exception = exception;
        }
    }

    public class ClientEngine : IDisposable
    {
        public EngineSettings Settings { get; private set; }
        readonly List<TorrentManager> Torrents = new List<TorrentManager>();

        public ClientEngine(EngineSettings settings)
        {
            Settings = settings;
        }

        public Task Register(TorrentManager manager)
        {
            manager.Engine = this;
            Torrents.Add(manager);
            return Task.FromResult(true);
        }

        public void Dispose()
        {
            foreach (TorrentManager manager in Torrents)
                manager.StopAsync().Wait();
        }
    }

    public class TorrentManager
    {
        public Torrent Torrent { get; private set; }
        public string SavePath { get; private set; }
        public TorrentSettings Settings { get; private set; }
        public TorrentState State { get; private set; }
        public Error Error { get; private set; }
        internal ClientEngine Engine;

        long BytesHave;
        volatile bool Stopping;
        Task Running;

        public TorrentManager(Torrent torrent, string savePath, TorrentSettings settings)
        {
            Torrent = torrent;
            SavePath = savePath;
            Settings = settings;
        }

        /// <summary>Percent of the torrent's bytes that are on disk and checked.</summary>
        public double Progress
        {
            get { return Torrent.Size == 0 ? 100.0 : Interlocked.Read(ref BytesHave) * 100.0 / Torrent.Size; }
        }

        public Task StartAsync()
        {
            Stopping = false;
            Error = null;
            Running = Task.Run(() => Run());
            return Task.FromResult(true);
        }

        public Task StopAsync()
        {
            Stopping = true;
            return Running == null ? Task.FromResult(true) : (Task)Running.ContinueWith(t => { State = TorrentState.Stopped; });
        }

        string FilePath(ITorrentFile file)
        {
            bool containing = Engine.Settings.CreateContainingDirectory && Torrent.IsMultiFile;
            return containing ? Path.Combine(SavePath, Torrent.Name, file.Path) : Path.Combine(SavePath, file.Path);
        }

        void Run()
        {
            try
            {
                State = TorrentState.Hashing;
                List<ITorrentFile> missing = FindFilesToFetch();
                State = TorrentState.Downloading;
                foreach (ITorrentFile file in missing)
                {
                    if (Stopping) return;
                    Fetch(file);
                }
                if (FindFilesToFetch().Count > 0)
                    throw new InvalidDataException("The web seed's files do not match the torrent's hashes.");
                State = TorrentState.Seeding;
            }
            catch (Exception ex)
            {
                Error = new Error(ex);
                State = TorrentState.Error;
            }
        }

        /// <summary>
        /// Hashes the files as one stream, piece by piece. A file that a failed piece touches is
        /// fetched whole; the bytes of the pieces that pass count as had.
        /// </summary>
        List<ITorrentFile> FindFilesToFetch()
        {
            var failed = new HashSet<ITorrentFile>();
            long have = 0;
            var piece = new byte[Torrent.PieceLength];
            int pieceFill = 0, pieceIndex = 0;
            var pieceFiles = new List<ITorrentFile>();

            using (SHA1 sha1 = SHA1.Create())
            {
                Action checkPiece = () =>
                {
                    byte[] hash = sha1.ComputeHash(piece, 0, pieceFill);
                    if (hash.SequenceEqual(Torrent.PieceHashes.Skip(pieceIndex * 20).Take(20)))
                        have += pieceFill;
                    else
                        failed.UnionWith(pieceFiles);
                    pieceIndex++;
                    pieceFill = 0;
                    pieceFiles.Clear();
                };

                foreach (ITorrentFile file in Torrent.Files)
                {
                    string path = FilePath(file);
                    bool usable = File.Exists(path) && new FileInfo(path).Length == file.Length;
                    if (!usable) failed.Add(file);
                    using (Stream stream = usable ? File.OpenRead(path) : null)
                    {
                        for (long left = file.Length; left > 0;)
                        {
                            if (!pieceFiles.Contains(file)) pieceFiles.Add(file);
                            // A missing file reads as zeros, so the pieces it shares still line up.
                            int read = (int)Math.Min(left, piece.Length - pieceFill);
                            if (stream != null)
                                read = stream.Read(piece, pieceFill, read);
                            else
                                Array.Clear(piece, pieceFill, read);
                            pieceFill += read;
                            left -= read;
                            if (pieceFill == piece.Length) checkPiece();
                        }
                    }
                }
                if (pieceFill > 0) checkPiece();
            }

            Interlocked.Exchange(ref BytesHave, have);
            return Torrent.Files.Where(failed.Contains).ToList();
        }

        void Fetch(ITorrentFile file)
        {
            // BEP 19: a seed address ending in '/' takes the torrent's name and the file's path.
            Uri seed = Torrent.HttpSeeds.FirstOrDefault();
            if (seed == null)
                throw new InvalidOperationException("The torrent has no web seed and there are no peers.");
            string address = seed.AbsoluteUri;
            if (address.EndsWith("/"))
            {
                var parts = new List<string>();
                if (Torrent.IsMultiFile) parts.Add(Torrent.Name);
                parts.AddRange(file.Path.Split(Path.DirectorySeparatorChar));
                address += string.Join("/", parts.Select(Uri.EscapeDataString));
            }

            string path = FilePath(file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var request = (HttpWebRequest)WebRequest.Create(address);
            using (var response = request.GetResponse())
            using (Stream input = response.GetResponseStream())
            using (Stream output = File.Create(path))
            {
                var buffer = new byte[65536];
                int read;
                while (!Stopping && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    Interlocked.Add(ref BytesHave, read);
                }
            }
        }
    }
}
