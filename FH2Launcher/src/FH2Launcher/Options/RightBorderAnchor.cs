/*
 * Enumerates four ways a field's right edge can be sized or anchored.
 */
using System.Windows.Forms;

namespace FH2Launcher.Options
{
    public enum RightBorderAnchor
    {
        AutoSize,
        RightBorder,
        Middle,
        FixedWidth
    }
}
