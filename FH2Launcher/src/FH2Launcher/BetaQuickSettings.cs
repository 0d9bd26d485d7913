/*
 * Builds the quick-settings panel, where the user chooses whether to create a local game, whether
 * to run it on a dedicated server hosted on Windows or on a WSL distribution found in the
 * registry, which game mode and map to use, and up to three extra client accounts. Each control
 * change writes its choice to Program.Settings and recomputes the static loadLevel, maxPlayers, ai
 * and svConfig values, which ClientInstance reads when it builds client command lines. The Load
 * handler fills every control while isLoad is set, so the change handlers do not overwrite the
 * saved settings during filling. Extra clients are kept in the static ExtraClients list, and a
 * label and account drop-down for each one are added and removed at runtime below the fixed
 * controls.
 */
using FH2Launcher.Configs;
using FH2Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Drawing;

namespace FH2Launcher
{
    public partial class BetaQuickSettings : UserControl
    {

        /// <summary>
        /// These static values are rebuilt by UpdateCmdLineSettings. Each one is null when no local
        /// game is created, and loadLevel, maxPlayers and ai are also null when the
        /// dedicated-server path is chosen.
        /// </summary>
        public static String loadLevel { get; set; }
        public static int? maxPlayers { get; set; }
        public static bool? ai { get; set; }
        public static ServerConfig svConfig { get; set; }

        /// <summary>
        /// Set by the two check boxes and the map handler. The game mode, server host and client
        /// handlers leave it unchanged.
        /// </summary>
        public static bool NeedsSaving { get; set; }
        public static List<ClientInstance> ExtraClients { get; set; }
        /// <summary>
        /// Maps a client combo box's position in Controls to its position in ExtraClients, so one
        /// shared selection handler can find which client to update.
        /// </summary>
        static Dictionary<int, int> ControlIndexToClientIndex { get; set; }
        /// <summary>
        /// True only inside BetaQuickSettings_Load. Every handler that writes settings checks it,
        /// so filling controls from the saved settings does not save them back.
        /// </summary>
        private bool isLoad = false;
        private List<MapListItem> mapList;
        private List<ServerHost> WslServerHosts;

        /// <summary>
        /// The map list and the WSL hosts are read once per control. The static ExtraClients list
        /// and the control mapping are replaced, so each new panel starts with no extra clients.
        /// </summary>
        public BetaQuickSettings()
        {
            InitializeComponent();
            mapList = MapListItem.ReadMapList(Path.Combine(PathHelper.FhModDirPath, "levels"));
            ExtraClients = new List<ClientInstance>();
            ControlIndexToClientIndex = new Dictionary<int, int>();
            WslServerHosts = GetWslServerHostList();
        }

        /// <summary>
        /// Order matters: the game mode is selected before UpdateMapComboList filters maps by it.
        /// UpdateLocalGameControls runs last and is called here directly, because the check-box
        /// handlers skip their work while isLoad is true.
        /// </summary>
        private void BetaQuickSettings_Load(object sender, EventArgs e)
        {
            isLoad = true;

            createLocalCheckBox.Checked = Program.Settings.BetaQsCreateLocal;
            runDediCheckBox.Checked = Program.Settings.BetaQsRunDedi;
            gameModeComboBox.DataSource = Enum.GetValues(typeof(GameModes));
            // The saved mode is stored as an int, so it is cast back to the enum to match an item
            // in the bound enum values.
            gameModeComboBox.SelectedItem = (GameModes)Program.Settings.BetaQsGameMode;

            UpdateMapComboList();
            UpdateServerHostList();
            UpdateLocalGameControls();

            isLoad = false;
        }

        private void BetaQuickSettings_Activated(object sender, EventArgs e)
        {
            MessageBox.Show("ACTIVATED");
        }

        private void createLocalCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!isLoad)
            {
                UpdateLocalGameControls();
                Program.Settings.BetaQsCreateLocal = createLocalCheckBox.Checked;
                NeedsSaving = true;
            }
        }

        private void runDediCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (!isLoad)
            {
                UpdateLocalGameControls();
                Program.Settings.BetaQsRunDedi = runDediCheckBox.Checked;
                NeedsSaving = true;
            }
        }

        private void mapComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!isLoad)
            {
                // UpdateCmdLineSettings reads mapComboBox.SelectedItem itself. The null check
                // below only guards the saving step.
                UpdateCmdLineSettings();
                MapListItem item = (MapListItem)mapComboBox.SelectedItem;
                if (item != null)
                {
                    Program.Settings.BetaQsMapName = item.Name;
                    Program.Settings.BetaQsMapSize = item.Size;
                    NeedsSaving = true;
                }
            }
        }

        private void gameModeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!isLoad)
            {
                // Rebinding the map list fires mapComboBox_SelectedIndexChanged, and since isLoad
                // is false that handler recomputes and saves the newly selected map.
                UpdateMapComboList();
                UpdateCmdLineSettings();
                if (gameModeComboBox.SelectedItem != null)
                {
                    Program.Settings.BetaQsGameMode = (int)(GameModes)gameModeComboBox.SelectedItem;
                }
            }
        }

        private void clientInstanceComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            PlayerAccount playerAccount = (PlayerAccount)comboBox.SelectedItem;
            // This finds the client by the box's current position in Controls, through the mapping
            // stored when the box was added.
            int controlIndex = this.Controls.IndexOf(comboBox);
            int clientIndex = ControlIndexToClientIndex[controlIndex];
            ExtraClients[clientIndex].Account = playerAccount;
        }

        private void addInstanceButton_Click(object sender, EventArgs e)
        {
            // Picks the first account that is not the default and is not already used by an extra
            // client. For example, with accounts A (the default), B and C, and one client already
            // on B, it picks C. If none is free, it falls back to DummyAccount.
            PlayerAccount playerAccount = null;
            foreach (PlayerAccount account in PlayerAccount.Accounts)
            {
                if (account != Gameplay.DefaultPlayerAccount)
                {
                    bool alreadyInUse = false;
                    foreach (ClientInstance clientInstance in ExtraClients)
                    {
                        if (clientInstance.Account.Id == account.Id)
                        {
                            alreadyInUse = true;
                            break;
                        }
                    }
                    if (!alreadyInUse)
                    {
                        playerAccount = account;
                        break;
                    }
                }
            }
            if (playerAccount == null)
            {
                playerAccount = PlayerAccount.DummyAccount;
            }

            if (!AddNewClientInstance(playerAccount))
            {
                return;
            }

            // The new client's index in ExtraClients. Labels start at 2, so index 0 is shown as
            // "Client #2:".
            int instanceNameCount = ExtraClients.Count - 1;
            // The new row takes the buttons' current Y. The buttons then move down one 26-pixel
            // row below it.
            int lastControlY = addInstanceButton.Location.Y;

            // LABEL
            Label clientInstanceLabel = new Label();
            clientInstanceLabel.AutoSize = true;
            clientInstanceLabel.BackColor = Color.Transparent;
            clientInstanceLabel.Location = new Point(19, lastControlY);
            clientInstanceLabel.Name = "clientInstanceLabel" + instanceNameCount.ToString();
            clientInstanceLabel.Size = new Size(68, 13);
            clientInstanceLabel.Text = "Client #" + (instanceNameCount + 2).ToString() + ":";

            // COMBO BOX
            ComboBox clientInstanceComboBox = new ComboBox();
            // The box has no parent yet, so it is given the panel's BindingContext. This lets the
            // DataSource binding and SelectedItem take effect before the box is added.
            clientInstanceComboBox.BindingContext = this.BindingContext;
            clientInstanceComboBox.Location = new Point(73, lastControlY);
            clientInstanceComboBox.Name = "clientInstanceAccount" + instanceNameCount.ToString();
            clientInstanceComboBox.Size = new Size(132, 21);
            clientInstanceComboBox.DataSource = null;
            clientInstanceComboBox.DisplayMember = "Name";
            // A copy is made so that adding the dummy account does not change
            // PlayerAccount.Accounts.
            List<PlayerAccount> accountList = new List<PlayerAccount>(PlayerAccount.Accounts);
            accountList.Add(PlayerAccount.DummyAccount);
            clientInstanceComboBox.DataSource = accountList;
            clientInstanceComboBox.SelectedItem = playerAccount;
            // The handler is attached after the initial selection is set, so setting it does not
            // write back to ExtraClients.
            clientInstanceComboBox.SelectedIndexChanged += new EventHandler(clientInstanceComboBox_SelectedIndexChanged);

            // ADD CONTROLS TO FORM
            this.Controls.Add(clientInstanceLabel);
            // The combo box is added after its label, so it is the last control.
            // removeClientButton_Click relies on this order.
            this.Controls.Add(clientInstanceComboBox);

            // STORE MAPPING OF CONTROL INDEX TO CLIENT INDEX
            int controlIndex = this.Controls.IndexOf(clientInstanceComboBox);
            ControlIndexToClientIndex.Add(controlIndex, instanceNameCount);

            int controlSpacing = 26;
            // SHIFT BUTTONS DOWN
            lastControlY += controlSpacing;
            addInstanceButton.Location = new Point(addInstanceButton.Location.X, lastControlY);
            removeClientButton.Location = new Point(removeClientButton.Location.X, lastControlY);

            // RESIZE PARENT
            this.Size = new Size(this.Size.Width, this.Size.Height + controlSpacing);
        }

        private void removeClientButton_Click(object sender, EventArgs e)
        {
            // The last client is dropped first. If there are no extra clients, the layout is left
            // untouched.
            if (!RemoveNewClientInstance())
            {
                return;
            }

            int lastControlY = addInstanceButton.Location.Y;

            // REMOVE COMBO BOX
            int accountDropdownControlIndex = this.Controls.Count - 1;
            ControlIndexToClientIndex.Remove(accountDropdownControlIndex);
            // Disposing removes the control from Controls. The label then becomes the last control
            // and is disposed next.
            this.Controls[accountDropdownControlIndex].Dispose();

            // REMOVE LABEL
            this.Controls[this.Controls.Count - 1].Dispose();

            int controlSpacing = 26;
            // SHIFT BUTTONS UP
            lastControlY -= controlSpacing;
            addInstanceButton.Location = new Point(addInstanceButton.Location.X, lastControlY);
            removeClientButton.Location = new Point(removeClientButton.Location.X, lastControlY);

            // RESIZE PARENT
            this.Size = new Size(this.Size.Width, this.Size.Height - controlSpacing);
        }

        private void serverHostComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!isLoad)
            {
                UpdateCmdLineSettings();
                // Only WSL host names are matched when restoring this setting in
                // UpdateServerHostList.
                Program.Settings.BetaQsServerHost = serverHostComboBox.SelectedItem.ToString();
            }
        }

        private bool AddNewClientInstance(PlayerAccount account)
        {
            // At most three extra clients are allowed. Each one's Index is its list position, so
            // the third one added gets index 2.
            if (ExtraClients.Count >= 3)
            {
                return false;
            }
            ClientInstance clientInstance = new ClientInstance(account, ExtraClients.Count);
            ExtraClients.Add(clientInstance);
            return true;
        }

        private bool RemoveNewClientInstance()
        {
            if (ExtraClients.Count == 0)
            {
                return false;
            }
            // Only the most recently added client can be removed, which matches the UI removing
            // the bottom row.
            ExtraClients.RemoveAt(ExtraClients.Count - 1);
            return true;
        }

        private void UpdateLocalGameControls()
        {
            bool localGameOn = createLocalCheckBox.Checked;

            // Server host follows only the dedicated-server box. The other three controls follow
            // the create-local box.
            serverHostComboBox.Enabled = runDediCheckBox.Checked;
            gameModeComboBox.Enabled = localGameOn;
            mapComboBox.Enabled = localGameOn;
            runDediCheckBox.Enabled = localGameOn;
            UpdateCmdLineSettings();
        }

        /// <summary>
        /// There are three outcomes. With no local game, everything is null. With a dedicated
        /// server, only svConfig is set, holding the map and sv.maxPlayers equal to the map size.
        /// Otherwise, loadLevel and maxPlayers are set from the map. When no map is selected, the
        /// previous values are kept.
        /// </summary>
        private void UpdateCmdLineSettings()
        {
            if (!createLocalCheckBox.Checked)
            {
                loadLevel = null;
                maxPlayers = null;
                ai = null;
                svConfig = null;
                return;
            }

            MapListItem item = (MapListItem)mapComboBox.SelectedItem;
            if (item != null)
            {
                if (runDediCheckBox.Checked)
                {
                    loadLevel = null;
                    maxPlayers = null;
                    ai = null;
                    svConfig = new ServerConfig((ServerHost)serverHostComboBox.SelectedItem);
                    svConfig.AddMap(item);
                    svConfig.SetOption("sv.maxPlayers", item.Size);
                }
                else
                {
                    loadLevel = item.Name;
                    maxPlayers = item.Size;
                    // ai is turned on only for Coop and Singleplayer maps.
                    if (item.GameMode == GameModes.Coop || item.GameMode == GameModes.Singleplayer)
                    {
                        ai = true;
                    }
                    else
                    {
                        ai = null;
                    }
                    svConfig = null;
                }
            }
        }

        private void UpdateMapComboList()
        {
            // This requires the game mode box to have a selection, because the cast from a null
            // SelectedItem would throw.
            GameModes mode = (GameModes)gameModeComboBox.SelectedItem;
            List<MapListItem> mapListForGameMode = new List<MapListItem>();
            foreach (MapListItem item in mapList)
            {
                if (item.GameMode == mode)
                {
                    mapListForGameMode.Add(item);
                }
            }

            // Binding selects the first item, whose handler saves it, so the saved map is read first.
            string savedMapName = Program.Settings.BetaQsMapName;
            int savedMapSize = Program.Settings.BetaQsMapSize;
            // The data source is cleared before setting DisplayMember, so the new list binds with
            // the title-and-size display.
            mapComboBox.DataSource = null;
            mapComboBox.DisplayMember = "TitleWithSize";
            mapComboBox.DataSource = mapListForGameMode;
            MapListItem item2 = MapListItem.FindMap(mapListForGameMode, savedMapName, savedMapSize);
            if (item2 != null)
            {
                mapComboBox.SelectedItem = item2;
            }
        }

        /// <summary>
        /// Each subkey is read for DistributionName and Version. A missing subkey or a missing
        /// Version throws inside the try and is skipped. A missing name stays null and is filtered
        /// out below.
        /// </summary>
        private List<ServerHost> GetWslServerHostList()
        {
            List<ServerHost> hostList = new List<ServerHost>();

            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Lxss", false);
            if (key == null)
            {
                return hostList;
            }

            foreach (var subKeyName in key.GetSubKeyNames())
            {
                string name = null;
                int version = -1;
                try
                {
                    using (RegistryKey subkey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Lxss\\" + subKeyName, false))
                    {
                        name = (string)subkey.GetValue("DistributionName");
                        version = (int)subkey.GetValue("Version");
                    }
                }
                catch
                {
                    continue;
                }
                if (name != null && version != -1)
                {
                    ServerHost host = new ServerHost(name, version);
                    hostList.Add(host);
                }
            }
            key.Close();
            return hostList;
        }

        /// <summary>
        /// Windows is always the first entry and the default selection. A saved host is matched by
        /// Name only among the WSL hosts, so any other saved value leaves Windows selected.
        /// </summary>
        private void UpdateServerHostList()
        {
            List<ServerHost> serverHosts = new List<ServerHost>();
            ServerHost windowsServerHost = new ServerHost("Windows");

            // FIRST OPTION IS ALWAYS LOCAL WINDOWS HOST
            serverHosts.Add(windowsServerHost);

            // WIN LINUX SUBSYSTEM INSTANCES FOLLOW WINDOWS INSTANCE
            foreach (ServerHost host in WslServerHosts)
            {
                serverHosts.Add(host);
            }

            serverHostComboBox.DataSource = null;
            serverHostComboBox.DisplayMember = "Title";
            serverHostComboBox.DataSource = serverHosts;
            // ALWAYS SELECT WINDOWS SERVER ON LOAD
            serverHostComboBox.SelectedItem = windowsServerHost;
            if (string.IsNullOrEmpty(Program.Settings.BetaQsServerHost))
            {
                return;
            }

            // SELECT PREVIOUSLY SELECTED SERVER HOST
            foreach (ServerHost wslHost in WslServerHosts)
            {
                if (wslHost.Name.Equals(Program.Settings.BetaQsServerHost))
                {
                    serverHostComboBox.SelectedItem = wslHost;
                    break;
                }
            }
        }
    }
}
