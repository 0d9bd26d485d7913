using System;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms;
using FH2Common;

namespace FH2Launcher
{
    public enum ConLineType
    {
        EmptyLine,
        Rem,
        MultiLineRem,
        BeginRem,
        EndRem,
        Object,
        ObjectTemplate,
        OtherCode,
        Flow,
        Deleted,
    }
}
