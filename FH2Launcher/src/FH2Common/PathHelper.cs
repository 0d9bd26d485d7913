/*
 * Builds the game's file-system layout from a single root, BfPath, set by Init. Each getter
 * combines and caches its path on first use, building on the one before: the root, then mods, then
 * mods\fh2, then its bin, settings, localization and Movies folders. The rest are path-string and
 * file helpers: they clear the read-only flag before overwriting or deleting, copy .exe and .dll
 * binaries between folders, create unique temp paths, and test whether a folder is writable.
 */
using System;
using System.IO;
using System.Reflection;

namespace FH2Common
{
    public static class PathHelper
    {
        static string _FhExePath = null;
        static string _FhServerExePath = null;
        static string _OpenFhServerExePath = null;

        public const string ModsRootDir = "mods";
        static string _ModsRootDirPath = null;

        static string _FhModDir = null;
        static string _FhModDirPath = null;
        static string _FhModDescPath = null;
        static string _FhUpdateModDescPath = null;
        static string _FhUpdateModDescPreUpdatePath = null;

        static string _FhSettingsDirPath = null;
        /// <summary>
        /// Because it is public and the getter uses ??, assigning this field replaces the derived
        /// localization path.
        /// </summary>
        public static string _FhLocalizationDirPath = null;

        static string _FhBinDir = null;
        static string _FhBinDirPath = null;

        public const string FhLauncherExe = "FH2Launcher.exe";
        static string _FhLauncherExePath = null;
        
        public const string FhUpdaterExe = "FH2Updater.exe";
        public const string FhUpdaterNewExe = "FH2UpdaterNew.exe";
        static string _FhUpdaterExePath = null;

        static string _FhMoviesDirPath = null;

        static string _FhAppDataPath = null;
        
        /// <summary>
        /// Every cached path is derived from this value. Init must run before the first path
        /// getter, because Path.Combine throws on a null root.
        /// </summary>
        public static string BfPath { get; private set; }
        public static string LocalAppData { get; private set; }

        /// <summary>
        /// Each value is cached on first read. A later Init with a different root does not update
        /// paths already read.
        /// </summary>
        public static string FhExePath { get { return _FhExePath ?? (_FhExePath = Path.Combine(BfPath, "ForgottenHope2.exe")); } }
        public static string FhServerExePath { get { return _FhServerExePath ?? (_FhServerExePath = Path.Combine(BfPath, "fh2_w32ded.exe")); } }
        public static string OpenFhServerExePath { get { return _OpenFhServerExePath ?? (_OpenFhServerExePath = Path.Combine(BfPath, "openfh2_w32ded.exe")); } }

        public static string ModsRootDirPath { get { return _ModsRootDirPath ?? (_ModsRootDirPath = Path.Combine(BfPath, ModsRootDir)); } }

        /// <summary>
        /// A relative path, "mods" plus "fh2", that is joined to BfPath by FhModDirPath and reused
        /// by FhBinDir.
        /// </summary>
        public static string FhModDir { get { return _FhModDir ?? (_FhModDir = Path.Combine(ModsRootDir, "fh2")); } }
        public static string FhModDirPath { get { return _FhModDirPath ?? (_FhModDirPath = Path.Combine(BfPath, FhModDir)); } }
        public static string FhModDescPath { get { return _FhModDescPath ?? (_FhModDescPath = Path.Combine(FhModDirPath, "mod.desc")); } }

        public static string FhUpdateModDescPath { get { return _FhUpdateModDescPath ?? (_FhUpdateModDescPath = Path.Combine(FhBinDirPath, "mod.desc")); } }
        public static string FhUpdateModDescPreUpdatePath { get { return _FhUpdateModDescPreUpdatePath ?? (_FhUpdateModDescPreUpdatePath = Path.Combine(FhBinDirPath, "mod.desc.pre_update")); } }
        
        public static string FhSettingsDirPath { get { return _FhSettingsDirPath ?? (_FhSettingsDirPath = Path.Combine(FhModDirPath, "fh2settings")); } }
        public static string FhLocalizationDirPath { get { return _FhLocalizationDirPath ?? (_FhLocalizationDirPath = Path.Combine(FhModDirPath, "localization")); } }

        public static string FhBinDir { get { return _FhBinDir ?? (_FhBinDir = Path.Combine(FhModDir, "bin")); } }
        public static string FhBinDirPath { get { return _FhBinDirPath ?? (_FhBinDirPath = Path.Combine(BfPath, FhBinDir)); } }

        public static string FhLauncherExePath { get { return _FhLauncherExePath ?? (_FhLauncherExePath = Path.Combine(FhBinDirPath, FhLauncherExe)); } }

        public static string FhUpdaterExePath { get { return _FhUpdaterExePath ?? (_FhUpdaterExePath = Path.Combine(FhBinDirPath, FhUpdaterExe)); } }
        public static string GetUpdaterExePath(string updaterExe) { return Path.Combine(FhBinDirPath, updaterExe); }

        public static string FhMoviesDirPath { get { return _FhMoviesDirPath ?? (_FhMoviesDirPath = Path.Combine(FhModDirPath, "Movies")); } }
        /// <summary>
        /// Unlike its neighbours, this path is recomputed on each call, though it builds on the
        /// cached Movies folder.
        /// </summary>
        public static string FhMenuBikPath { get { return Path.Combine(FhMoviesDirPath, "menu.bik"); } }
        public static string FhAppDataPath { get { return _FhAppDataPath ?? (_FhAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Forgotten Hope 2")); } }

        public static void Init(string battlefieldPath)
        {
            BfPath = battlefieldPath;
        }

        /// <summary>
        /// Joins the parts one by one with Path.Combine. An absolute part therefore discards
        /// everything before it.
        /// </summary>
        public static string Combine(string path, params string[] pathParts)
        {
            foreach(string p in pathParts)
                path = Path.Combine(path, p);
            return path;
        }

        /// <summary>
        /// Converts slashes and trims backslashes from both ends. For example, "/mods/fh2/" becomes
        /// "mods\fh2".
        /// </summary>
        public static string NormalRelativePath(string path)
        {
            return path.Replace('/', '\\').Trim(new char[] { '\\' });
        }

        /// <summary>
        /// Trims only trailing backslashes, so a leading UNC "\\" survives. For example,
        /// "C:/Games/BF2/" becomes "C:\Games\BF2".
        /// </summary>
        public static string NormalFullPath(string path)
        {
            return path.Replace('/', '\\').TrimEnd(new char[] { '\\' });
        }

        /// <summary>
        /// Removes nParts trailing components. For example, "C:\a\b\c" with 2 gives "C:\a". Zero or
        /// a negative count returns the path unchanged.
        /// </summary>
        public static string CutLastParts(string path, int nParts)
        {
            while(nParts-- > 0)
                path = Path.GetDirectoryName(path);

            return path;
        }

        public static bool FileExists(string path, params string[] pathParts)
        {
            return File.Exists(Combine(path, pathParts));
        }

        public static bool DirectoryExists(string path, params string[] pathParts)
        {
            return Directory.Exists(Combine(path, pathParts));
        }

        public static void CreateDirectoryIfNotExists(string path, params string[] pathParts)
        {
            path = Combine(path, pathParts);
            if(!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// The destination is deleted first, including a read-only one, because File.Move fails
        /// when the target already exists.
        /// </summary>
        public static void MoveFile(string srcFilePath, string dstFilePath)
        {
            DeleteFile(dstFilePath);
            File.Move(srcFilePath, dstFilePath);
        }

        /// <summary>
        /// The read-only flag is cleared on the target because File.Copy with overwrite fails on a
        /// read-only destination.
        /// </summary>
        public static void CopyFile(string srcFilePath, string dstFilePath)
        {
            RemoveFileReadOnlyFlag(dstFilePath);
            File.Copy(srcFilePath, dstFilePath, true);
        }

        /// <summary>
        /// Returns true only when a file existed and was deleted. A missing file returns false and
        /// is not an error.
        /// </summary>
        public static bool DeleteFile(string filePath)
        {
            if(File.Exists(filePath))
            {
                InternalRemoveReadOnlyFlag(filePath);
                File.Delete(filePath);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false instead of throwing on I/O or access errors. Other exceptions, such as an
        /// invalid path, still reach the caller.
        /// </summary>
        public static bool CarefreeDeleteFile(string filePath)  // Does not throw on I/O error. Could do out of space, access denied, etc.
        {
            try {
                return DeleteFile(filePath);
            }
            catch(IOException) {
                return false;
            }
            catch(UnauthorizedAccessException) {
                return false;
            }
        }

        static void InternalRemoveReadOnlyFlag(string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            if(fileInfo.IsReadOnly)
                fileInfo.IsReadOnly = false;
        }

        public static void RemoveFileReadOnlyFlag(string filePath)
        {
            if(File.Exists(filePath))
                InternalRemoveReadOnlyFlag(filePath);
        }

        /// <summary>
        /// Deletes each subfolder of mods\bf2\cache, with all its contents, under the given root or
        /// the local application data folder. Files lying directly in the cache folder are kept.
        /// </summary>
        public static void ClearShaderCache(string rootPath = null)
        {
            if(rootPath == null)
                rootPath = PathHelper.FhAppDataPath;

            var dir = Path.Combine(rootPath, @"mods\bf2\cache");
            if(Directory.Exists(dir))
            {
                var di = new System.IO.DirectoryInfo(dir);
                foreach(var subDir in di.GetDirectories())
                    subDir.Delete(true);
            }
        }

        /// <summary>
        /// First removes every .exe and .dll from the destination, then copies those from the
        /// source, so the destination ends up with exactly the source's binaries. The returned
        /// updater path is built, not checked for existence.
        /// </summary>
        public static string CopyBinaries(string srcDirPath, string dstDirPath, string updaterExe = null)
        {
            // Delete previous binaries.
            DirectoryInfo prevDirInfo = new DirectoryInfo(dstDirPath);
            foreach(FileInfo fileInfo in prevDirInfo.GetFiles())
            { 
                if(StrUtils.Eq(fileInfo.Extension, ".exe", ".dll"))
                    DeleteFile(fileInfo.FullName);
            }

            // Copy new binaries.
            DirectoryInfo binDirInfo = new DirectoryInfo(srcDirPath);
            foreach(FileInfo fileInfo in binDirInfo.GetFiles())
            {
                if(StrUtils.Eq(fileInfo.Extension, ".exe", ".dll"))
                {
                    // The flag is cleared on the source file so the copy does not inherit it.
                    InternalRemoveReadOnlyFlag(fileInfo.FullName);
                    CopyFile(fileInfo.FullName, Path.Combine(dstDirPath, fileInfo.Name));
                }
            }

            // Return updater executable path.
            return Path.Combine(dstDirPath, updaterExe ?? PathHelper.FhUpdaterExe);
        }

        /// <summary>
        /// CodeBase is a file URI. Its path part is unescaped (for example "%20" back to a space)
        /// before the directory name is taken.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                var uriBuilder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path));
            }
        }

        /// <summary>
        /// Loops until no file or folder exists at the generated name. Nothing is created, so the
        /// caller must create the file or folder itself.
        /// </summary>
        public static string GetUniqueTempPath()
        {
            string tmpPath = Path.GetTempPath();

            string uniquePath;
            do {
                uniquePath = Path.Combine(tmpPath, Guid.NewGuid().ToString("N"));
            }
            while(File.Exists(uniquePath) || Directory.Exists(uniquePath));

            return uniquePath;
        }
        
        /// <summary>
        /// Creates a randomly named one-byte-buffer file that is deleted when closed. Any
        /// exception, of any type, counts as not writable.
        /// </summary>
        public static bool IsDirectoryWritable(string dirPath)
        {
            try {
                using(FileStream fs = File.Create(Path.Combine(dirPath, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                { }
                return true;
            }
            catch {
                return false;
            }
        }

        /// <summary>
        /// The target paths are made by swapping the sourcePath prefix for targetPath in each full
        /// path. Folders are created first so every file copy has an existing parent folder, and
        /// existing files are overwritten.
        /// </summary>
        public static void CopyFilesRecursively(string sourcePath, string targetPath)
        {
            //Now Create all of the directories
            foreach(string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dirPath.Replace(sourcePath, targetPath));

            //Copy all the files & Replaces any files with the same name
            foreach(string newPath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
                File.Copy(newPath, newPath.Replace(sourcePath, targetPath), true);
        }
    }
}
