using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using FH2Common;

namespace FH2Launcher
{
    /// <summary>
    /// The server list on the main window: the servers the list service names, one a line as
    /// "name&lt;TAB&gt;host:port". The chosen one is joined as Play joins a server.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    public class UcServerView : UserControl
    {
        /// <summary>
        /// Each line of the list is "name&lt;TAB&gt;host:port".
        /// </summary>
        public const string ServerListUrl = "https://master.gamespy.example/fh2/serverlist.txt";

        ListView ListServers;
        Label LabelStatus;
        Button ButtonJoin, ButtonRefresh;

        public UcServerView()
        {
            Size = new Size(440, 300);
            BackColor = SystemColors.Control;

            ListServers = new ListView() { View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false, Location = new Point(8, 8), Size = new Size(424, 240) };
            ListServers.Columns.Add("Server", 280);
            ListServers.Columns.Add("Address", 140);
            ListServers.DoubleClick += (s, e) => Join();
            Controls.Add(ListServers);

            LabelStatus = new Label() { AutoSize = false, Location = new Point(8, 258), Size = new Size(240, 34), TextAlign = ContentAlignment.MiddleLeft };
            Controls.Add(LabelStatus);

            ButtonRefresh = new Button() { Text = "Refresh", AutoSize = true };
            ButtonRefresh.Click += (s, e) => Refresh();
            Controls.Add(ButtonRefresh);
            DialogBase.AdjustButtonSize(ButtonRefresh);

            ButtonJoin = new Button() { Text = "Join", AutoSize = true };
            ButtonJoin.Click += (s, e) => Join();
            Controls.Add(ButtonJoin);
            DialogBase.AdjustButtonSize(ButtonJoin);

            // The buttons are right-aligned to the list's right edge, at y = 262.
            DialogBase.RightAlignButtons(new[] { ButtonRefresh, ButtonJoin }, ListServers.Right, 262);

            // The list is loaded when the control first loads.
            Load += (s, e) => Refresh();
        }

        /// <summary>
        /// This replaces Control.Refresh, so calling Refresh reloads the server list rather than
        /// only repainting.
        /// </summary>
        public override void Refresh()
        {
            ListServers.Items.Clear();
            LabelStatus.Text = "Reading the server list...";
            var webClient = new WebClient();
            // Started from the UI thread, WebClient raises this event on that thread, so the
            // controls can be updated directly.
            webClient.DownloadStringCompleted += (s, e) =>
            {
                if (e.Error != null)
                {
                    LabelStatus.Text = "The server list could not be read: " + e.Error.Message;
                    return;
                }
                foreach (string line in e.Result.Split('\n'))
                {
                    // '\r' is trimmed so CRLF files parse. Lines without exactly two tab-separated
                    // fields are skipped.
                    string[] fields = line.Trim('\r').Split('\t');
                    if (fields.Length == 2)
                        ListServers.Items.Add(new ListViewItem(fields));
                }
                LabelStatus.Text = StrUtils.GetNumberWithNoun(ListServers.Items.Count, "server", "servers");
            };
            webClient.DownloadStringAsync(new Uri(ServerListUrl));
        }

        void Join()
        {
            // Does nothing when no server is selected.
            if (ListServers.SelectedItems.Count == 0)
                return;

            Form form = FindForm();
            try
            {
                // The second column holds host:port, and the scheme prefix makes it a full
                // address. A malformed address throws GameServerAddressException, which is
                // reported below.
                var server = new GameServerAddress(form, "fh2://" + ListServers.SelectedItems[0].SubItems[1].Text);
                // The window closes only when Play reports success.
                if (Program.Play(form, server))
                    form.Close();
            }
            catch (GameServerAddressException e)
            {
                Program.Report(form, e.Message);
            }
        }
    }
}
