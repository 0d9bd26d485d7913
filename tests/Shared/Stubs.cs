using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace FH2Tests
{
    /// <summary>
    /// The stand-ins of stubs/, as the tests use them: game folders, published versions.
    /// </summary>
    public static class Stubs
    {
        public static readonly string RepoRoot = FindRepoRoot();
        public static readonly string Binaries = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
#if BETA
        public const string Configuration = "Beta";
#else
        public const string Configuration = "Debug";
#endif

        /// <summary>A beta login the web server stand-in accepts.</summary>
        public const string BetaLogin = "tester", BetaPassword = "secret";

        static Stubs()
        {
            File.WriteAllText("/tmp/fh2-stubs/beta-logins", BetaLogin + ":" + BetaPassword + "\n");
        }

        static string FindRepoRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "FH2.slnx")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public static string Script(string script, params string[] args)
        {
            var psi = new ProcessStartInfo(script.EndsWith(".py") ? "python3" : "bash", "\"" + Path.Combine(RepoRoot, script) + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.EnvironmentVariables["CONFIGURATION"] = Configuration;
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new Exception(script + " failed: " + output);
                return output;
            }
        }

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "fh2-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A stand-in game install of this version, with the built binaries in its bin.</summary>
        public static string MakeGame(string version)
        {
            string game = NewFolder();
            Script("stubs/game/make-game.sh", game, version, Binaries);
            return game;
        }

        /// <summary>Writes files (relative path, text) under a new folder.</summary>
        public static string Files(params string[] pathsAndTexts)
        {
            string dir = NewFolder();
            for (int i = 0; i < pathsAndTexts.Length; i += 2)
            {
                string path = Path.Combine(dir, pathsAndTexts[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, pathsAndTexts[i + 1]);
            }
            return dir;
        }

        public static string ModDesc(string version)
        {
            return "<mod><version>" + version + "</version></mod>";
        }

        /// <summary>
        /// Runs while these files of the web server stand-in never come: named pipes, which the
        /// server waits on until they are opened here afterwards.
        /// </summary>
        public static void Unanswered(Action run, params string[] files)
        {
            foreach (string file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.Delete(file);
                Process.Start("mkfifo", "\"" + file + "\"").WaitForExit();
            }
            try { run(); }
            finally
            {
                foreach (string file in files)
                {
                    new FileStream(file, FileMode.Open, FileAccess.ReadWrite).Dispose();
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Waits up to ten seconds for a file another process writes; tells whether it came. It
        /// counts once it holds something, as it is made before it is written.
        /// </summary>
        public static bool WaitForFile(string path)
        {
            Func<bool> written = () => File.Exists(path) && new FileInfo(path).Length > 0;
            for (int i = 0; i < 100 && !written(); i++) Thread.Sleep(100);
            return written();
        }

        /// <summary>Clears the cached static strings of a class, such as PathHelper's paths.</summary>
        public static void ResetStatics(Type type)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                if (field.FieldType == typeof(string) && !field.IsLiteral && !field.IsInitOnly)
                    field.SetValue(null, null);
        }
    }
}
