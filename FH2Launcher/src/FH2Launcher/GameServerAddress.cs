/*
 * Turns a server address typed by the user into an IPv4 address and a port for the game's
 * join-server command line. The text is parsed as a URI. An IPv4 host is kept as it is, and any
 * other host name is resolved on a background worker under BusyForm, which keeps the first IPv4
 * result. Every failure surfaces as GameServerAddressException or its invalid-address subclass.
 */
using FH2Common;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.ComponentModel;

namespace FH2Launcher
{
    class GameServerAddressException: Exception
    {
        /// <summary>
        /// The message is formatted only when arguments are given, so a message passed alone, such
        /// as a resolver's error text, is used literally even if it contains braces that
        /// string.Format would reject.
        /// </summary>
        public GameServerAddressException(string format, params object[] pars)
            : base(pars.Count() > 0 ? string.Format(format, pars) : format)
        {
        }
    }

    class GameServerInvalidAddressException : GameServerAddressException
    {
        public GameServerInvalidAddressException(string address)
            : base("\"{0}\" is not a valid server address.", address)
        {
        }
    }

    class GameServerAddress
    {
        public readonly string IP;
        public readonly int Port;
        public string BfCommandLineArg => $"+joinServer {IP} +port {Port}";

        // throws GameServerAddressExceptions
        public GameServerAddress(Form owner, string uriString)
        {
            Uri uri;
            try
            {
                uri = new Uri(uriString);
            }
            catch (UriFormatException)
            {
                throw new GameServerInvalidAddressException(uriString);
            }

            if (StrUtils.IsEmpty(uri.Host))
                throw new GameServerInvalidAddressException(uriString);

            if (uri.HostNameType == UriHostNameType.IPv4)
            {
                IP = uri.Host;
            }
            else
            {
                BusyFormResult r = BusyForm.Start(owner, ResolveAddressWorker, uri.Host, "Resolving IP address", false, null);
                if (r.ErrorMessage != null)
                    throw new GameServerAddressException(r.ErrorMessage);
                IP = r.Result.ToString();
            }

            // Uri reports -1 when the text has no port and its scheme has no known default, and
            // then 16567 is used.
            Port = (uri.Port >= 0) ? uri.Port : 16567;
        }

        static object ResolveAddressWorker(BackgroundWorker worker, DoWorkEventArgs e)
        {
            string hostnameOrAddress = e.Argument.ToString();
            IPHostEntry ipHostInfo;

            try
            {
                ipHostInfo = Dns.GetHostEntry(hostnameOrAddress);
            }
            catch
            {
                throw new GameServerInvalidAddressException(hostnameOrAddress);
            }

            // Only an InterNetwork (IPv4) entry is returned, the first one listed, so a host with
            // only IPv6 addresses reaches the throw below.
            foreach (IPAddress address in ipHostInfo.AddressList)
                if (address.AddressFamily == AddressFamily.InterNetwork)
                    return address.ToString();

            throw new GameServerAddressException("Could not resolve IP address of the \"{0}\" server.", hostnameOrAddress);
        }
    }
}
