using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using FH2Common;
using FH2Launcher.Configs;

namespace FH2Launcher
{
    /// <summary>
    /// Checks an online account's nick and password with the login service the game uses (its
    /// presence server, GPCM: a challenge, then a login whose response is an MD5 over the
    /// password, the nick and both challenges).
    /// </summary>
    public static class GameSpy
    {
        public enum VerifyResult
        {
            Success,
            Error,
            Skipped,
        }

        public const string LoginHost = "gpcm.gamespy.example";
        public const int LoginPort = 29900;

        /// <summary>
        /// A refused login is reported (unless quiet) and gives Error. When the service can't be
        /// reached the user may go on without the check (Skipped).
        /// </summary>
        public static VerifyResult VerifyLogin(Form owner, PlayerAccount account, bool quiet)
        {
            BusyFormResult result = BusyForm.Start(owner, VerifyLoginWorker, new[] { account.GameSpyNick, account.GetPassword() ?? "" }, "Verifying player account", false, "Skip");
            if (result.Cancelled)
                return VerifyResult.Skipped;

            if (result.ErrorMessage != null)
            {
                if (quiet)
                    return VerifyResult.Skipped;
                var msgBox = new CustomMessageBox(owner) { Text = StrUtils.FormatError("verifying the player account", result.ErrorMessage), IconType = CustomMessageBoxIcons.WARNING };
                msgBox.AddButton("Ignore", true);
                msgBox.AddButton("Cancel");
                return msgBox.Show() == CustomMessageBox.ButtonIndex.Btn0 ? VerifyResult.Skipped : VerifyResult.Error;
            }

            string refusal = result.Result as string;
            if (refusal == null)
                return VerifyResult.Success;
            if (!quiet)
                Program.Report(owner, string.Format("The login of \"{0}\" was refused:\n\n{1}", account.GameSpyNick, refusal), CustomMessageBoxIcons.ERROR);
            return VerifyResult.Error;
        }

        /// <summary>
        /// Returns null when the login is accepted, else the service's reason.
        /// </summary>
        static object VerifyLoginWorker(BackgroundWorker worker, DoWorkEventArgs e)
        {
            string[] login = (string[])e.Argument;
            using (var client = new TcpClient(LoginHost, LoginPort))
            {
                client.ReceiveTimeout = 15000;
                NetworkStream stream = client.GetStream();

                string serverChallenge = GetValue(ReadMessage(stream), "challenge");
                string clientChallenge = Guid.NewGuid().ToString("N");
                string passwordHash = StrUtils.CalculateMD5Hash(login[1]);
                string response = StrUtils.CalculateMD5Hash(passwordHash + new string(' ', 48) + login[0] + clientChallenge + serverChallenge + passwordHash);

                byte[] request = Encoding.ASCII.GetBytes(string.Format("\\login\\\\challenge\\{0}\\uniquenick\\{1}\\response\\{2}\\id\\1\\final\\", clientChallenge, login[0], response));
                stream.Write(request, 0, request.Length);

                string reply = ReadMessage(stream);
                if (reply.StartsWith("\\lc\\2"))
                    return null;
                return GetValue(reply, "errmsg") ?? "The login service gave no reason.";
            }
        }

        static string ReadMessage(NetworkStream stream)
        {
            var message = new StringBuilder();
            var buffer = new byte[1024];
            while (!message.ToString().EndsWith("\\final\\"))
            {
                int read = stream.Read(buffer, 0, buffer.Length);
                if (read == 0)
                    throw new Exception("The login service closed the connection.");
                message.Append(Encoding.ASCII.GetString(buffer, 0, read));
            }
            return message.ToString();
        }

        /// <summary>
        /// Messages are \key\value pairs: GetValue(@"\lc\1\challenge\ABC\final\", "challenge") is "ABC".
        /// </summary>
        static string GetValue(string message, string key)
        {
            string[] parts = message.Split('\\');
            for (int i = 1; i + 1 < parts.Length; i += 2)
                if (parts[i] == key)
                    return parts[i + 1];
            return null;
        }
    }
}
