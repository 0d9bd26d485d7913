/*
 * Enumerates column layouts: a single column, or one of two columns.
 */
using System.Windows.Forms;

namespace FH2Launcher.Options
{
    enum FieldColumnModes
    {
        SingleColumn,
        TwoColumns_1,
        TwoColumns_2,
    }
}
