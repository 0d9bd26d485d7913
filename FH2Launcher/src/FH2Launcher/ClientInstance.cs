/*
 * Builds the command line for one extra game client. It adds the mod path, a player name and
 * password taken from the account, a window size and a screen position derived from Index, and a
 * join target chosen from BetaQuickSettings' static svConfig and loadLevel.
 */
using FH2Launcher.Configs;
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace FH2Launcher
{
    public class ClientInstance
    {
        public ClientInstance(PlayerAccount account, int index)
        {
            Account = account;
            Index = index;
        }
        public PlayerAccount Account { get; set; }
        public int Index { get; set; }
        public string GetBf2CmdLine()
        {
            StringBuilder sb = new StringBuilder();
            
            sb.Append("+menu 1 ");
            sb.Append("+modPath ");
            sb.Append(FH2Common.PathHelper.FhModDir.Replace('\\', '/'));

            // The dummy account adds no player arguments. Online accounts use their nick plus
            // their password when one exists, and offline accounts use their Name.
            if (!PlayerAccount.IsDummy(Account))
            {
                if (Account.IsOnline)
                {
                    sb.Append(" +playerName ");
                    sb.Append(FH2Common.StrUtils.EscapeCommandLineArg(Account.GameSpyNick));
                    String password = Account.GetPassword();
                    if (!string.IsNullOrEmpty(password))
                    {
                        sb.Append(" +playerPassword ");
                        sb.Append(FH2Common.StrUtils.EscapeCommandLineArg(password));
                    }
                }
                else
                {
                    sb.Append(" +playerName ");
                    sb.Append(FH2Common.StrUtils.EscapeCommandLineArg(Account.Name));
                }
            }

            sb.Append(" +fullscreen 0 ");

            // Windows default to 800x600 unless Video.WindowedMode supplies its own size.
            int szx = 800;
            int szy = 600;

            if (Video.WindowedMode)
            {
                szx = Video.WindowWidth;
                szy = Video.WindowHeight;
            }

            sb.Append(" +szx ");
            sb.Append(FH2Common.StrUtils.ToStr(szx));
            sb.Append(" +szy ");
            sb.Append(FH2Common.StrUtils.ToStr(szy));

            int wx;
            int wy;
            // Windows are tiled by Index. With an 800x600 size, index 0 goes at (800,0), index 1
            // at (0,600) and index 2 at (800,600).
            if (Index == 0)
            {
                wx = szx;
                wy = 0;
            }
            else
            {
                wx = szx * (Index - 1);
                wy = szy;
            }

            sb.Append(" +wx ");
            sb.Append(FH2Common.StrUtils.ToStr(wx));
            sb.Append(" +wy ");
            sb.Append(FH2Common.StrUtils.ToStr(wy));

            sb.Append(" +restart 1");
            sb.Append(" +multi 1");
            if (BetaQuickSettings.svConfig != null)
            {
                sb.Append(" +joinServer ");
                sb.Append(BetaQuickSettings.svConfig.GetServerIp());
            }
            else if (!String.IsNullOrEmpty(BetaQuickSettings.loadLevel))
            {
                sb.Append(" +joinServer 127.0.0.1");
            }
            
            return sb.ToString();
        }
    }
}
