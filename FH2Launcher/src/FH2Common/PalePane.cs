using System.Windows.Forms;
using System.Drawing;

namespace FH2Common
{
    // A simple class that's just a panel with white background (looks okay on XP and slightly better on W7).
    [System.ComponentModel.DesignerCategory("")] // Prevent code formatters from messing up the auto-generated code.
    class PalePane : UserControl
    {
        public PalePane()
        {
            // GrowOnly lets the panel grow to fit its children but never shrink below the size set
            // on it.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowOnly;
            BackColor = SystemColors.ControlLightLight;

            // Not selectable, so it never takes focus from the dialog's buttons.
            SetStyle(System.Windows.Forms.ControlStyles.Selectable, false);
        }
    }
}
