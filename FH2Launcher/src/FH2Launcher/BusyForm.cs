/*
 * Declares the delegate signature for work that runs on a BackgroundWorker.
 */
using System.Windows.Forms;
using System.ComponentModel;
using FH2Common;

namespace FH2Launcher
{
    public delegate object BusyFormWorkerFunction(BackgroundWorker worker, DoWorkEventArgs e);

}
