// Stand-in for the MonoTorrent package, which no package registry serves here: reading .torrent
// files (this file) and downloading their content (Client.cs). Only the members the updater calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace MonoTorrent
{
    public interface ITorrentFile
    {
        string Path { get; }
        long Length { get; }
    }

    class TorrentFile : ITorrentFile
    {
        public string Path { get; set; }
        public long Length { get; set; }
    }

    public class Torrent
    {
        public string Name { get; private set; }
        public IList<ITorrentFile> Files { get; private set; }
        public IList<Uri> HttpSeeds { get; private set; }
        public int PieceLength { get; private set; }
        internal byte[] PieceHashes { get; private set; }
        internal bool IsMultiFile { get; private set; }

        public long Size
        {
            get { return Files.Sum(f => f.Length); }
        }

        /// <summary>
        /// Bad input fails here with whatever cast, lookup or index error it hits, such as
        /// KeyNotFoundException. MonoTorrent's own Load reports an unreadable torrent as a
        /// TorrentException.
        /// </summary>
        public static Torrent Load(string path)
        {
            int pos = 0;
            var root = (Dictionary<string, object>)Bencode.Decode(File.ReadAllBytes(path), ref pos);
            var info = (Dictionary<string, object>)root["info"];
            var torrent = new Torrent();
            torrent.Name = Bencode.Text(info["name"]);
            torrent.PieceLength = (int)(long)info["piece length"];
            torrent.PieceHashes = (byte[])info["pieces"];

            // A single-file torrent names its file; a multi-file one lists paths as parts.
            torrent.Files = new List<ITorrentFile>();
            torrent.IsMultiFile = info.ContainsKey("files");
            if (torrent.IsMultiFile)
            {
                foreach (Dictionary<string, object> file in (List<object>)info["files"])
                {
                    string[] parts = ((List<object>)file["path"]).Select(Bencode.Text).ToArray();
                    torrent.Files.Add(new TorrentFile { Path = System.IO.Path.Combine(parts), Length = (long)file["length"] });
                }
            }
            else
                torrent.Files.Add(new TorrentFile { Path = torrent.Name, Length = (long)info["length"] });

            // The web seeds (BEP 19) are one address or a list of them.
            torrent.HttpSeeds = new List<Uri>();
            object urlList;
            if (root.TryGetValue("url-list", out urlList))
            {
                var urls = urlList as List<object> ?? new List<object> { urlList };
                foreach (object url in urls)
                    torrent.HttpSeeds.Add(new Uri(Bencode.Text(url)));
            }
            return torrent;
        }
    }

    static class Bencode
    {
        public static string Text(object value)
        {
            return Encoding.UTF8.GetString((byte[])value);
        }

        public static object Decode(byte[] data, ref int pos)
        {
            switch ((char)data[pos])
            {
                case 'i':
                    int end = Array.IndexOf(data, (byte)'e', pos);
                    long number = long.Parse(Encoding.ASCII.GetString(data, pos + 1, end - pos - 1));
                    pos = end + 1;
                    return number;
                case 'l':
                    var list = new List<object>();
                    for (pos++; data[pos] != 'e';)
                        list.Add(Decode(data, ref pos));
                    pos++;
                    return list;
                case 'd':
                    var dict = new Dictionary<string, object>();
                    for (pos++; data[pos] != 'e';)
                    {
                        string key = Text(Decode(data, ref pos));
                        dict[key] = Decode(data, ref pos);
                    }
                    pos++;
                    return dict;
                default:
                    if (data[pos] < '0' || data[pos] > '9')
                        throw new InvalidDataException("Not a bencoded value.");
                    int colon = Array.IndexOf(data, (byte)':', pos);
                    int length = int.Parse(Encoding.ASCII.GetString(data, pos, colon - pos));
                    var bytes = new byte[length];
                    Array.Copy(data, colon + 1, bytes, 0, length);
                    pos = colon + 1 + length;
                    return bytes;
            }
        }
    }
}
