/*
 * Writes a dedicated-server configuration and map list, then starts or stops the server either as
 * a local Windows process or inside a WSL distribution. It also builds map entries from the level
 * folders' XML descriptions, runs background jobs behind a modal progress dialog, and parses and
 * edits `.con` script lines word by word. ServerConfig collects options through SetOption and maps
 * through AddMap. Save writes both files through ConFile and, for WSL, copies them into `/tmp`.
 * GetLaunchCmd refers to those same files, so Save has to run before the returned command is
 * started. BusyForm.Start blocks until the worker finishes, because the dialog refuses to close
 * until Worker_OnCompleted sets DialogResult to OK.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

using FH2Common;
using System.Xml;

namespace FH2Launcher
{
/// <summary>
/// Holds server options as strings keyed by console option name, along with the ordered maps to
/// rotate. The constructor seeds the defaults, and any later SetOption call for the same name
/// replaces them.
/// </summary>
public class ServerConfig
{
	// --------------------------------------------------------------------------
	private List<MapListItem> MapList = null;
	/// <summary>
	/// Because values are assigned through the indexer, a duplicate key never throws: the last
	/// value set wins, and each option is written once.
	/// </summary>
	private Dictionary<string, string> serverSettings = null;
	/// <summary>
	/// These two names serve both as the Windows file names and as the `/tmp` names inside WSL, so
	/// Save and GetLaunchCmd agree only while they share these constants.
	/// </summary>
	private const string MAPLIST_FILENAME = "beta_maplist.con";
	private const string SETTINGS_FILENAME = "beta_serversettings.con";
	public string MapListPath { get; set; }
	public string ServerSettingsPath { get; set; }
	public ServerHost ServerHost { get; set; }

	// --------------------------------------------------------------------------
	public ServerConfig(ServerHost serverHost)
	{
		ServerHost = serverHost;
		MapList = new List<MapListItem>();
		serverSettings = new Dictionary<string, string>();
		// For a WSL host the files are first written to the Windows temp directory, and Save then
		// copies them into the distribution's `/tmp`.
		string settings_dir_path = ServerHost.IsWslDistro ?
			System.Environment.GetEnvironmentVariable("temp") :
			PathHelper.FhSettingsDirPath;

		MapListPath = Path.Combine(settings_dir_path, MAPLIST_FILENAME);
		ServerSettingsPath = Path.Combine(settings_dir_path, SETTINGS_FILENAME);

		// here we set the "default" settings
		SetOption("sv.serverName", "FH2 BetaTest Dedicated Server");
		SetOption("sv.password", "");
		SetOption("sv.internet", 0);
		SetOption("sv.serverIP", "");
		SetOption("sv.serverPort", 16567);
		SetOption("sv.welcomeMessage", "");
		SetOption("sv.punkBuster", 0);
		SetOption("sv.allowFreeCam", 1);
		SetOption("sv.allowExternalViews", 1);
		SetOption("sv.allowNoseCam", 1);
		SetOption("sv.hitIndicator", 1);
		SetOption("sv.maxPlayers", 64);
		SetOption("sv.numPlayersNeededToStart", 1);
		SetOption("sv.notEnoughPlayersRestartDelay", 15);
		SetOption("sv.startDelay", 1);
		SetOption("sv.endDelay", 1);
		SetOption("sv.spawnTime", 1);
		SetOption("sv.manDownTime", 1);
		SetOption("sv.endOfRoundDelay", 1);
		SetOption("sv.ticketRatio", 200);
		SetOption("sv.roundsPerMap", 3);
		SetOption("sv.timeLimit", 0);
		SetOption("sv.scoreLimit", 0);
		SetOption("sv.soldierFriendlyFire", 100);
		SetOption("sv.vehicleFriendlyFire", 100);
		SetOption("sv.soldierSplashFriendlyFire", 100);
		SetOption("sv.vehicleSplashFriendlyFire", 100);
		SetOption("sv.tkPunishEnabled", 1);
		SetOption("sv.tkNumPunishToKick", 3);
		SetOption("sv.tkPunishByDefault", 0);
		SetOption("sv.votingEnabled", 1);
		SetOption("sv.voteTime", 90);
		SetOption("sv.minPlayersForVoting", 2);
		SetOption("sv.teamVoteOnly", 1);
		SetOption("sv.gameSpyPort", 29900);
		SetOption("sv.allowNATNegotiation", 0);
		SetOption("sv.interfaceIP", "");
		SetOption("sv.autoRecord", 0);
		SetOption("sv.demoIndexURL", @"http://");
		SetOption("sv.demoDownloadURL", @"http://");
		SetOption("sv.autoDemoHook", @"adminutils/demo/rotate_demo.exe");
		SetOption("sv.demoQuality", 1);
		SetOption("sv.adminScript", @"default");
		SetOption("sv.timeBeforeRestartMap", 30);
		SetOption("sv.autoBalanceTeam", 0);
		SetOption("sv.teamRatioPercent", 100);
		SetOption("sv.coopBotRatio", 50);
		SetOption("sv.coopBotCount", 48);
		SetOption("sv.coopBotDifficulty", 70);
		SetOption("sv.voipEnabled", 0);
		SetOption("sv.voipQuality", 3);
		SetOption("sv.voipServerRemote", 0);
		SetOption("sv.voipServerRemoteIP", "");
		SetOption("sv.voipServerPort", 55125);
		SetOption("sv.voipBFClientPort", 55123);
		SetOption("sv.voipBFServerPort", 55124);
		SetOption("sv.voipSharedPassword", "");
		SetOption("sv.useGlobalRank", 1);
		SetOption("sv.useGlobalUnlocks", 1);
		SetOption("sv.sponsorText", "");
		SetOption("sv.sponsorLogoURL", @"");
		SetOption("sv.communityLogoURL", @"");
		SetOption("sv.radioSpamInterval", 3);
		SetOption("sv.radioMaxSpamFlagCount", 999);
		SetOption("sv.radioBlockedDurationTime", 60);
		SetOption("sv.friendlyFireWithMines", 1);
	}

	// --------------------------------------------------------------------------
	private ProcessStartInfo WslExec(string cmd, bool hidden = false)
	{
		// Produces `--distribution NAME --exec bash -c <escaped cmd>`, so the whole command
		// reaches bash as a single string argument and can use pipes, `&&` and `$(...)`.
		var q_cmd = new StringBuilder();
		q_cmd.Append(" --distribution ");
		q_cmd.Append(ServerHost.Name);
		q_cmd.Append(" --exec bash -c ");
		q_cmd.Append(cmd.EscapeCommandLineArg());

		ProcessStartInfo psi = new ProcessStartInfo("wsl.exe", q_cmd.ToString());

		if (hidden)
			psi.WindowStyle = ProcessWindowStyle.Hidden;

		return psi;
	}

	// --------------------------------------------------------------------------
	private void CopyToWsl(string winPath, string wslPath)
	{
		// `wslpath` converts the Windows path inside the distribution. Each single quote becomes
		// `'\''` (close, escaped quote, reopen), so `it's` ends up inside the quotes as `it'\''s`.
		// wslPath is inserted unquoted, so callers pass a plain shell word such as `/tmp`.
		StringBuilder sb = new StringBuilder();
		sb.Append("cp \"$(wslpath '");
		sb.Append(winPath.Replace("'", "'\\''"));
		sb.Append("')\" ");
		sb.Append(wslPath);
		// The wait keeps Save from returning before the copy has finished.
		Process.Start(WslExec(sb.ToString(), true)).WaitForExit();
	}

	// --------------------------------------------------------------------------
	private string WslPath(string path)
	{
		// Runs `wslpath` inside the distribution and returns its output with trailing CR/LF
		// removed. Redirecting standard output requires UseShellExecute to be false.
		Process p = new Process();
		p.StartInfo = WslExec("wslpath '" + path.Replace("'", "'\\''") + "'", true);
		p.StartInfo.CreateNoWindow = true;
		p.StartInfo.UseShellExecute = false;
		p.StartInfo.RedirectStandardOutput = true;
		p.Start();
		p.WaitForExit();
		return p.StandardOutput.ReadToEnd().TrimEnd(new char[] { '\r', '\n' });
	}

	// --------------------------------------------------------------------------
	public string GetServerIp()
	{
		// Only WSL 2 distributions get their own address, the first that "hostname -I" lists.
		// Every other host is reached at loopback.
		if (this.ServerHost.IsWslDistro && this.ServerHost.WslVersion == 2)
		{
			System.Diagnostics.Process p = new System.Diagnostics.Process();
			p.StartInfo.FileName = "wsl.exe";
			p.StartInfo.Arguments = "--distribution " + this.ServerHost.Name + " hostname -I";
			p.StartInfo.CreateNoWindow = true;
			p.StartInfo.UseShellExecute = false;
			p.StartInfo.RedirectStandardOutput = true;
			p.Start();
			p.WaitForExit();
			// `hostname -I` prints space-separated addresses, and only the first is kept. Empty
			// output yields an empty string, since Split returns one empty element.
			return p.StandardOutput.ReadToEnd().Trim().Split(' ')[0];
		}
		return "127.0.0.1";
	}

	// --------------------------------------------------------------------------
	public void KillRunningInstance()
	{
		if (this.ServerHost.IsWslDistro)
		{
			// On WSL, pkill matches by pattern, so every process whose name contains `fh2` is
			// signalled. On Windows, only the first process found with the dedicated-server name
			// is killed.
			Process.Start(WslExec("pkill fh2", true)).WaitForExit();
		}
		else
		{
			Process inst = Process.GetProcesses()
				.Where(process => process.ProcessName.Eq("fh2_w32ded"))
				.FirstOrDefault();

			if (inst != null)
				inst.Kill();
		}
	}

	// --------------------------------------------------------------------------
	public ProcessStartInfo GetLaunchCmd()
	{
		// The WSL branch changes into the game directory (translated with wslpath and single-quote
		// escaped) and runs the start script with the `/tmp` copies that Save made. The Windows
		// branch passes the mod path with forward slashes and picks the executable from the
		// UseOpenFH2 setting.
		var args = new StringBuilder();

		if (this.ServerHost.IsWslDistro)
		{
			var wsl_bf_path = WslPath(PathHelper.BfPath);
			args.Append("cd '");
			args.Append(wsl_bf_path.Replace("'", "'\\''"));
			args.Append("' && ./start-fh2.sh");
			args.Append(" +config "); args.Append("/tmp/" + SETTINGS_FILENAME);
			args.Append(" +mapList "); args.Append("/tmp/" + MAPLIST_FILENAME);
			return WslExec(args.ToString());
		}
		else
		{
			args.Append(" +modPath ");
			args.Append(PathHelper.FhModDir.Replace('\\', '/'));

			args.Append(" +config ");
			args.Append(ServerSettingsPath.EscapeCommandLineArg());

			args.Append(" +mapList ");
			args.Append(MapListPath.EscapeCommandLineArg());

			return new ProcessStartInfo(
				Program.Settings.UseOpenFH2 ? PathHelper.OpenFhServerExePath : PathHelper.FhServerExePath,
				args.ToString());
		}
	}

	// --------------------------------------------------------------------------
	public void AddMap(MapListItem map)
	{
		// Maps are written in insertion order, and duplicates are kept.
		MapList.Add(map);
	}

	// --------------------------------------------------------------------------
	public void SetOption(string option, int value)
	{
		// Integer values are stored as text, so both overloads feed the same string dictionary
		// that SaveServerSettings writes.
		serverSettings[option] = value.ToStr();
	}

	// --------------------------------------------------------------------------
	public void SetOption(string option, string value)
	{
		serverSettings[option] = value;
	}

	// --------------------------------------------------------------------------
	public void Save()
	{
		// Both files are written before any copy, so the WSL copies in `/tmp` always overwrite any
		// previous ones with the current settings.
		SaveServerSettings();
		SaveMaplist();
		if (this.ServerHost.IsWslDistro)
		{
			CopyToWsl(ServerSettingsPath, "/tmp");
			CopyToWsl(MapListPath, "/tmp");
		}
	}

	// --------------------------------------------------------------------------
	private void SaveServerSettings()
	{
		// Each stored option is written with SetStrOption. Unlike the map list, the file's
		// existing lines are not deleted first.
		ConFile con = new ConFile(ServerSettingsPath, false);
		foreach (var setting in this.serverSettings)
			con.SetStrOption(setting.Key, setting.Value);
		con.Save();
	}

	// --------------------------------------------------------------------------
	private void SaveMaplist()
	{
		ConFile con = new ConFile(MapListPath, false);
		// Clearing every line first makes the file hold only the current list.
		con.DeleteAllLines();
		foreach (var map in MapList)
		{
			string game_mode = null;

			// GameMode is tested first. Every other mode falls through to size, so a 32-player
			// single-player map becomes `mapList.append NAME sp2 32`, and a size other than 16, 32
			// or 64 skips the map entirely.
			if (map.GameMode == GameModes.Conquest)
			{
				game_mode = "gpm_cq";
			}
			else if (map.GameMode == GameModes.Coop)
			{
				game_mode = "gpm_coop";
			}
			else if (map.Size == 64)
			{
				game_mode = "sp3";
			}
			else if (map.Size == 32)
			{
				game_mode = "sp2";
			}
			else if (map.Size == 16)
			{
				game_mode = "sp1";
			}
			else
			{
				continue;
			}

			con.InsertLine("{0} {1} {2} {3}", "mapList.append", map.Name, game_mode, map.Size.ToStr());
		}
		con.Save();
	}
}

/// <summary>
/// A host is either a WSL distribution, with a version number that GetServerIp checks against 2, or
/// a non-WSL host created by the one-argument constructor. ToString returns the name.
/// </summary>
public class ServerHost
{
	public string Name;
	public int WslVersion;
	public bool IsWslDistro;

	public ServerHost(string name, int wslversion)
	{
		this.Name = name;
		this.WslVersion = wslversion;
		this.IsWslDistro = true;
	}

	public ServerHost(string name)
	{
		this.Name = name;
		this.WslVersion = 0;
		this.IsWslDistro = false;
	}

	public override string ToString()
	{
		return Name;
	}
}

/// <summary>
/// Each item is one playable combination of map folder, game mode and player count, so a single
/// level can produce several items.
/// </summary>
public class MapListItem
{
	public string Name;
	public int Size;
	public string Title;
	public string TitleWithSize;
	public GameModes GameMode;

	public MapListItem(string name, string title, int size, GameModes gm)
	{
		Name = name;
		Size = size;
		Title = title;
		// TitleWithSize is computed only here, so later changes to Title or Size do not update it.
		TitleWithSize = Title + " - " + size.ToString();
		GameMode = gm;
	}

	public override string ToString()
	{
		return TitleWithSize;
	}

	public static List<MapListItem> ReadMapList(string levelsPath)
	{
		List<MapListItem> ret = new List<MapListItem>();

		// A missing directory yields an empty list. Each subfolder except the menu-fix one is
		// treated as a map, and a folder without `info\<folder>.desc` is skipped.
		if (Directory.Exists(levelsPath) == true)
		{
			foreach (string dirPath in Directory.GetDirectories(levelsPath))
			{
				string dirName = Path.GetFileName(dirPath);
				if (string.Compare(dirName, "zzz_menufix", StringComparison.OrdinalIgnoreCase) == 0)
					continue; // don't show "menu fix" as a map

                string descFile = Path.Combine(dirPath, "info\\" + dirName + ".desc");
				if (File.Exists(descFile))
					ReadMapDesc(descFile, ret, dirName);
			}
			ret.Sort(CompareMapListItems);
		}
		return ret;
	}

	/// <summary>
	/// Parses one description file and appends its items to `maps`. The file is read as
	/// Windows-1252, and the null XmlResolver stops external DTDs or entities from being fetched.
	/// </summary>
	private static void ReadMapDesc(string descPath, List<MapListItem> maps, string dirName)
	{
		string name = null;
		XmlDocument xml = new XmlDocument();
		List<int> aiSingleMapSizes = new List<int>();
		List<int> singleMapSizes = new List<int>();

		try
		{
			using (var fileStream = new FileStream(descPath, FileMode.Open, FileAccess.Read))
			using (var xmlReader = new XmlTextReader(new StreamReader(fileStream, System.Text.Encoding.GetEncoding(1252))))
			{
				xmlReader.XmlResolver = null;
				xml.Load(xmlReader);
			}

			// getting the map's user-friendly title
			XmlNodeList name_nodes = xml.GetElementsByTagName("name");
			// The title comes from the first `<name>` element. Titles starting with "testmap" are
			// prefixed with the folder name, and the folder name is used when no `<name>` exists.
			if (name_nodes.Count > 0)
			{
				name = name_nodes[0].InnerText.Trim();
				if (name.ToLower().StartsWith("testmap"))
					name = dirName + " (" + name + ")"; // let's make a name like "Twisted River (testmap)"
			}
			else
			{
				name = dirName;
			}

			// reading the map's game mode
			foreach (XmlNode node in xml.GetElementsByTagName("mode"))
			{
				// Modes without a `type` attribute, or with an unrecognised type, are ignored. The
				// single-player types sp1, sp2 and sp3 only record sizes 16, 32 and 64 for the
				// pass after the loop.
				var type = node.Attributes.GetNamedItem("type");
				if (type == null)
					continue;

				GameModes gameMode;
				string typeName = type.Value.ToLower();

				if (typeName == "gpm_cq")
					gameMode = GameModes.Conquest;
				else if (typeName == "gpm_coop")
					gameMode = GameModes.Coop;
				else if (typeName == "sp1")
				{
					singleMapSizes.Add(16);
					continue;
				}
				else if (typeName == "sp2")
				{
					singleMapSizes.Add(32);
					continue;
				}
				else if (typeName == "sp3")
				{
					singleMapSizes.Add(64);
					continue;
				}
				else
					continue;

				// reading map sizes
				foreach (XmlNode node_2 in node.ChildNodes)
				{
					if (node_2.Name != "maptype")
						continue;

					var num_of_players = node_2.Attributes.GetNamedItem("players");
					if (num_of_players == null)
						continue;

					// A non-numeric `players` value throws FormatException, which returns early.
					// Items already added from this file stay in `maps`, but no single-player
					// items are added for it.
					int size = int.Parse(num_of_players.Value.Trim());
					maps.Add(new MapListItem(dirName, name, size, gameMode));

					// We need to check whether a gpm_cq map is playable in single player, but asm indication is
					// present for coop maps only. Let's add to the list of AI sizes such maps
					// that appear twice in the list <mode> : the first with type=gpm_cq, and then with type=gpm_coop .
					if (gameMode == GameModes.Conquest)
					{
						var ai = node_2.Attributes.GetNamedItem("ai");
						if (ai != null && ai.Value == "1")
							aiSingleMapSizes.Add(size);
					}
				}
			}
		}
		catch (XmlException)
		{
			return;
		}
		catch (FormatException)
		{
			return;
		}

		// Adding maps to the list: search for those maps that are present in `aiSingleMapSizes` and
		// `singleMapSizes`
		foreach (int single_size in singleMapSizes)
		{
			if (aiSingleMapSizes.Contains(single_size))
				maps.Add(new MapListItem(dirName, name, single_size, GameModes.Singleplayer));
		}
	}

	/// <summary>
	/// Orders items by Title (culture-sensitive string.Compare), then by GameMode's numeric value,
	/// then by ascending Size.
	/// </summary>
	private static int CompareMapListItems(MapListItem a, MapListItem b)
	{
		int c = string.Compare(a.Title, b.Title);

		if (c == 0)
		{
			c = (int)a.GameMode - (int)b.GameMode;

			if (c == 0)
				c = a.Size - b.Size;
		}
		return c;
	}

	public static MapListItem FindMap(List<MapListItem> maps, string name, int size)
	{
		// Matches by exact size and case-insensitive folder name and returns the first hit. A
		// non-positive size or an empty name returns null without searching.
		if (size > 0 && name.Length > 0)
		{
			foreach (MapListItem map in maps)
			{
				if (map.Size == size && string.Compare(map.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
					return map;
			}
		}
		return null;
	}
}

/// <summary>
/// Flattens a completed worker's outcome. An error takes priority and leaves Cancelled false.
/// Result is read only when there is no error and no cancellation, because
/// RunWorkerCompletedEventArgs.Result throws in those cases.
/// </summary>
public class BusyFormResult
{
	public readonly bool Cancelled;
	public readonly string ErrorMessage;
	public readonly object Result;

	public BusyFormResult(RunWorkerCompletedEventArgs e)
	{
		if (e.Error != null)
		{
			ErrorMessage = e.Error.Message;
			Cancelled = false;
			Result = null;
		}
		else
		{
			ErrorMessage = null;
			Cancelled = e.Cancelled;
			if (Cancelled == false)
				Result = e.Result;
			else
				Result = null;
		}
	}
}

[DesignerCategory("")]
public class BusyForm : DialogBase
{
	/// <summary>
	/// A job reporting progress 0 disables the cancel button, and any other value enables it. Only
	/// 0 is tested, so -1 is just a readable name for "enable".
	/// </summary>
	public const int PROGRESS_DISABLE_CANCEL = 0;
	public const int PROGRESS_ENABLE_CANCEL = -1;

	// --------------------------------------------------------------------------
	private Label StatusLabel;
	private Button CancelJobButton;
	private BusyFormWorkerFunction UserWorkerFunction;
	private object WorkerArgument;
	private BackgroundWorker Worker;
	private BusyFormResult Result;

	// --------------------------------------------------------------------------
	private BusyForm(
		Form owner,
		BusyFormWorkerFunction func, object workerArg,
		string formCaption,
		bool hasStatusText, string cancelButtonText)
	{
		this.UserWorkerFunction = func;
		this.WorkerArgument = workerArg;

		BeforeCreatingControls();

		// BackgroundWorker raises ProgressChanged and RunWorkerCompleted on the thread that
		// started it. Here that is the UI thread in OnFormLoad, so those handlers can touch
		// controls.
		Worker = new BackgroundWorker();
		Worker.WorkerReportsProgress = true;
		Worker.WorkerSupportsCancellation = true;
		Worker.DoWork += new DoWorkEventHandler(Worker_OnDoWork);
		Worker.ProgressChanged += new ProgressChangedEventHandler(Worker_OnProgressChanged);
		Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_OnCompleted);

		// create the Pale pane (whitish panel), hosting the progress bar and cancel button
		var pane = new PalePane();
			pane.Location = new Point(0, 0);
			this.Controls.Add(pane);

		if (hasStatusText)
		{
			StatusLabel = new Label();
			StatusLabel.AutoSize = true;
			StatusLabel.Text = "Status text";
			StatusLabel.AutoEllipsis = true;
			StatusLabel.TabStop = false;
			StatusLabel.Location = new Point(10, 12);
			StatusLabel.MaximumSize = new Size(304, StatusLabel.Height);
			pane.Controls.Add(StatusLabel);
		}
		else
		{
			StatusLabel = null;
		}

		// create the progress bar
		int progress_y = StatusLabel != null ? StatusLabel.Bottom + 10 : 12;
		var progress_bar = new ProgressBar();
			progress_bar.Style = ProgressBarStyle.Marquee;
			progress_bar.MarqueeAnimationSpeed = 30;
			progress_bar.Location = new Point(12, progress_y);
			progress_bar.Size = new Size(300, 21);
			pane.Controls.Add(progress_bar);

		pane.Size = new Size(324, progress_bar.Bottom + 12);

		// create the "cancel" button
		if (cancelButtonText.IsEmpty() == false)
		{
			CancelJobButton = new Button();
				CancelJobButton.Text = cancelButtonText;
				CancelJobButton.AutoSize = true;
				CancelJobButton.AutoSizeMode = AutoSizeMode.GrowOnly;
				AdjustButtonSize(CancelJobButton, 90, 25);
				CancelJobButton.Location = new Point(pane.Right - 9 - CancelJobButton.Width, pane.Bottom + 12);
				CancelJobButton.Click += new EventHandler(CancelButton_OnClick);
				this.Controls.Add(CancelJobButton);
				// Making the cancel button the AcceptButton means Enter requests cancellation.
				AcceptButton = CancelJobButton;
				ClientSize = new Size(pane.Right, CancelJobButton.Bottom + 9);
		}
		else
		{
			CancelJobButton = null;
			ClientSize = new Size(pane.Right, pane.Bottom);
		}

		// A dialog without an owner gets the product name in front of its caption.
		this.Text = owner == null ? Application.ProductName + " - " + formCaption : formCaption;

		AfterCreatingControls(owner, true);

		// add event handlers AFTER creating controls
		Load += new EventHandler(OnFormLoad);
		FormClosing += new FormClosingEventHandler(OnFormClosing);
	}

	// --------------------------------------------------------------------------
	private void OnFormLoad(object sender, EventArgs e)
	{
		// Clears the "Status text" placeholder set during construction.
		if (StatusLabel != null)
			StatusLabel.Text = "";
		Worker.RunWorkerAsync(WorkerArgument);
	}

	// --------------------------------------------------------------------------
	private void OnFormClosing(object sender, FormClosingEventArgs e)
	{
		// Every close attempt, including the window's close box, is refused until the worker
		// completes and sets DialogResult to OK.
		if (DialogResult != DialogResult.OK)
			e.Cancel = true;
	}

	// --------------------------------------------------------------------------
	private void CancelButton_OnClick(object sender, EventArgs e)
	{
		// CancelAsync only sets CancellationPending. The job function has to poll it and set
		// `e.Cancel`, or the dialog stays open until the job ends by itself.
		Worker.CancelAsync();
	}

	// --------------------------------------------------------------------------
	private void Worker_OnDoWork(object sender, DoWorkEventArgs e)
	{
		// Runs on the worker thread. The function's return value becomes the completed Result, and
		// any exception it throws arrives as `e.Error` and ends up in BusyFormResult.ErrorMessage.
		e.Result = UserWorkerFunction.Invoke(sender as BackgroundWorker, e);
	}

	// --------------------------------------------------------------------------
	private void Worker_OnProgressChanged(object sender, ProgressChangedEventArgs e)
	{
		// defines whether the "cancel" button should be enabled or not:
		if (CancelJobButton != null)
		{
			bool enable_cancel_button = e.ProgressPercentage != PROGRESS_DISABLE_CANCEL;
			if (CancelJobButton.Enabled != enable_cancel_button)
				CancelJobButton.Enabled = enable_cancel_button;
		}

		// if user state is a string, set it as a status text
		if (e.UserState is string && StatusLabel != null)
			StatusLabel.Text = EscapeControlText((string)e.UserState);
	}

	// --------------------------------------------------------------------------
	private void Worker_OnCompleted(object sender, RunWorkerCompletedEventArgs e)
	{
		// Result is stored before DialogResult is set, because setting DialogResult closes the
		// modal dialog and Start then returns Result.
		Result = new BusyFormResult(e);
		DialogResult = DialogResult.OK;
	}

	// --------------------------------------------------------------------------
	public static BusyFormResult Start(
		Form owner,
		BusyFormWorkerFunction func, object workerArgument,
		string formCaption,
		bool hasStatusText = false, string cancelButtonText = null)
	{
		// Start blocks in ShowDialog until the job has finished.
		BusyForm f = new BusyForm(owner, func, workerArgument, formCaption, hasStatusText, cancelButtonText);
		f.ShowDialog();
		return f.Result;
	}
}

public class ConException : Exception
{
	/// <summary>
	/// The message is built with string.Format, so literal braces in `format` must be doubled.
	/// </summary>
	public ConException(string format, params object[] args)
		: base(string.Format(format, args))
	{}
}

/// <summary>
/// A word's span within its line text. Start is the index of its first character (the opening quote
/// when quoted), End is its last character, and Value excludes the quotes. In `a "b c"` the second
/// word has Start 2, End 6 and Value `b c`.
/// </summary>
public class ConWord
{
	public string Value;
	public int Start;
	public int End;
	public bool IsQuoted;

	public ConWord(string full_text, int start, int next_start, bool is_quoted)
	{
		Start = start;
		End = next_start - 1;
		IsQuoted = is_quoted;

		if (is_quoted)
			Value = full_text.Substring(start + 1, next_start - start - 2); // skip the trailing quote
		else
			Value = full_text.Substring(start, next_start - start);
	}

	/// <summary>
	/// A placeholder with End -1 and an empty value. SetWord treats End &lt; 0 as an insertion at
	/// Start.
	/// </summary>
	public ConWord(int start)
	{
		Start = start;
		End = -1;
		IsQuoted = false;
		Value = "";
	}

	public void CutFirstDotBlock()
	{
		// Drops everything up to and including the first dot and moves Start forward by the same
		// amount: `ObjectTemplate.create` becomes `create` with Start + 15. A value without a dot
		// stays unchanged, since IndexOf gives -1 + 1 = 0.
		int dot_pos = Value.IndexOf('.') + 1;
		Value = Value.Substring(dot_pos);
		Start += dot_pos;
	}

	public void SetValue(string value, bool force_quotes)
	{
		Value = value;
		// A quoted word stays quoted. An unquoted word becomes quoted when GetQuoteFlag asks for
		// it. End is recomputed from the new length: Start 4 with `x y` newly quoted gives End 4 +
		// 3 - 1 + 2 = 8, covering `"x y"`.
		if (IsQuoted == false)
		{
			IsQuoted = GetQuoteFlag(Value, force_quotes);
		}
		else if (Value.IndexOf('"') >= 0)
		{
			throw new Exception("ConWord contains quotes.");
		}
		End = Start + Value.Length - 1;
		if (IsQuoted == true)
			End += 2;
	}

	public static bool GetQuoteFlag(string value, bool force_quotes)
	{
		// Values containing `"` are rejected, since quoted words have no escape. Quotes are
		// required for an empty value, when forced, or when any whitespace is present.
		if (value.IndexOf('"') >= 0)
			throw new Exception("ConWord contains quotes.");

		if (value.Length == 0 | force_quotes)
			return true;

		foreach (char ch in value)
		{
			if (char.IsWhiteSpace(ch))
				return true;
		}
		return false;
	}
}

/// <summary>
/// A parsed script line. Edits splice the raw Text in place, so indentation, spacing and trailing
/// text outside the edited word are kept.
/// </summary>
public class ConLine
{
	public string Text;
	protected List<ConWord> Words;
	public ConLineType Type;
	public ConFile Owner;

	// --------------------------------------------------------------------------
	public ConLine(ConFile owner, string text)
	{
		bool b = false;
		Init(owner, text, ref b);
	}

	// --------------------------------------------------------------------------
	public ConLine(ConFile owner, string text, ref bool is_in_comment_block)
	{
		// The ref flag carries comment-block state from one line to the next: `beginrem` sets it
		// and `endrem` clears it.
		Init(owner, text, ref is_in_comment_block);
	}

	// --------------------------------------------------------------------------
	private void Init(ConFile owner, string text, ref bool is_in_comment_block)
	{
		Owner = owner;
		Text = text;
		Words = new List<ConWord>();

		if (text.IsEmpty())
		{
			if (is_in_comment_block)
				Type = ConLineType.MultiLineRem;
			else
				Type = ConLineType.EmptyLine;
			return;
		}

		ConWord first_word = GetNextWordFromText();
		if (first_word.IsQuoted)
			throw new ConException("Starts with the quote character (\").");

		string first_word_str = first_word.Value;

		// `beginrem` and `endrem` are checked before the in-block test so they can open and close
		// a block. Any other line inside a block becomes MultiLineRem with no words.
		if (first_word_str.Eq("beginrem"))
		{
			Type = ConLineType.BeginRem;
			is_in_comment_block = true;
			return;
		}
		else if (first_word_str.Eq("endrem"))
		{
			Type = ConLineType.EndRem;
			is_in_comment_block = false;
			return;
		}
		else if (is_in_comment_block)
		{
			Type = ConLineType.MultiLineRem;
			return;
		}
		else if (first_word_str.Eq("rem"))
		{
			Type = ConLineType.Rem;
			// A `rem` line stores the rest of the line, trimmed, as a single word, so the comment
			// text can be read or replaced with index 0.
			ConWord trailing = GetTrailingTextAsWord(first_word.End + 1);
			Words.Add(trailing);
			return;
		}

		// The `ObjectTemplate.` or `Object.` prefix is removed from word 0 and recorded as the
		// line Type, so word 0 holds just the method name.
		if (StrUtils.StartsWith(first_word_str, "ObjectTemplate."))
		{
			Type = ConLineType.ObjectTemplate;
			first_word.CutFirstDotBlock();
		}
		else if (StrUtils.StartsWith(first_word_str, "Object."))
		{
			Type = ConLineType.Object;
			first_word.CutFirstDotBlock();
		}
		else if (first_word_str.Eq(FlowOps))
			Type = ConLineType.Flow;
		else
			Type = ConLineType.OtherCode;

		Words.Add(first_word);

		// Reads the remaining words in order until GetNextWordFromText returns null at the end of
		// the text.
		for (;;)
		{
			ConWord word = GetNextWordFromText();
			if (word == null)
				break;
			Words.Add(word);
		};
	}

	// --------------------------------------------------------------------------
	public int GetLineNo()
	{
		// Gives the 1-based position in the owner's Lines list and throws for a line that is not
		// in that list.
		int i = Owner.Lines.IndexOf(this);
		if (i < 0)
			throw new Exception("The line doesn't belong to the owner.");
		return i + 1;
	}

	// --------------------------------------------------------------------------
	public bool IsType(ConLineType type)
	{
		return Type == type;
	}

	// --------------------------------------------------------------------------
	public bool IsComment()
	{
		return (Type == ConLineType.Rem
			|| Type == ConLineType.BeginRem
			|| Type == ConLineType.MultiLineRem
			|| Type == ConLineType.EndRem);
	}

	// --------------------------------------------------------------------------
	public int WordCount { get { return Words.Count; } }

	// --------------------------------------------------------------------------
	private ConWord GetNextWordFromText()
	{
		int len = Text.Length;
		// Scanning resumes after the last stored word's End, so Words must be appended in text
		// order. A quoted word runs to the next quote, and an unterminated one throws. An unquoted
		// word runs to whitespace, so `a"b` stays a single word.
		int start = Words.Count == 0 ? 0 : Words.Last().End + 1;

		while (start < len && char.IsWhiteSpace(Text[start]))
			start++;

		if (start >= len)
			return null;

		if (Text[start] == '"')
		{
			int end = Text.IndexOf('"', start + 1);
			if (end < 0)
				throw new ConException("Missing trailing quote character (\").");
			return new ConWord(Text, start, end + 1, true);
		}
		else
		{
			int end = start + 1;
			while (end < len && !char.IsWhiteSpace(Text[end]))
				end++;
			return new ConWord(Text, start, end, false);
		}
	}

	// --------------------------------------------------------------------------
	private ConWord GetTrailingTextAsWord(int start)
	{
		// Trims both ends of the rest of the line. For a bare `rem` (End 2, start 3) nothing
		// follows, so a placeholder at index 4 is returned. A later SetWord pads Text to `rem `
		// and appends the value there.
		int len = Text.Length;
		int pos = start;

		while (pos < len && char.IsWhiteSpace(Text[pos]))
			pos++;

		if (pos >= len)
			return new ConWord(start + 1);

		int end = len - 1;
		while (char.IsWhiteSpace(Text[end]))
			end--;

		return new ConWord(Text, pos, end + 1, false);
	}

	// --------------------------------------------------------------------------
	protected ConWord GetWordObj(int index)
	{
		// Index 0 on a wordless line gets an "empty line" message, and any other missing index is
		// reported as a missing argument, with the 1-based line number.
		if (index < 0)
			throw new ConException("Invalid index - {0}.", index);
		if (index >= Words.Count)
		{
			if (index == 0)
				throw new ConException("Line {0}: The line is empty.", GetLineNo());
			else
				throw new ConException("Line {0}: The expression does not have argument #{1}. Probably, it's a syntax error.", GetLineNo(), index);
		}
		return Words[index];
	}

	// --------------------------------------------------------------------------
	public string this[int index]
	{
		get
		{
			return GetWordObj(index).Value;
		}
	}

	// --------------------------------------------------------------------------
	public bool WordIs(int index, params string[] whats)
	{
		return (GetWordObj(index).Value).Eq(whats);
	}

	// --------------------------------------------------------------------------
	public string TryGetWord(int index)
	{
		// Unlike the indexer, this returns null instead of throwing for an out-of-range index.
		if (index < 0 || index >= Words.Count)
			return null;
		else
		{
			return Words[index].Value;
		}
	}

	// --------------------------------------------------------------------------
	public void SetWord(int index, string value, bool force_quotes = false)
	{
		ConWord wo = GetWordObj(index);

		if (value == wo.Value)
		{
			// An equal value is skipped unless quotes are forced on a word that is not yet quoted.
			// Only real edits mark the owner as modified.
			bool quotes_coincide = force_quotes == false || wo.IsQuoted == true;
			if (quotes_coincide)
				return;
		}

		Owner.IsModified = true;

		string s1 = Text.Substring(0, Math.Min(wo.Start, Text.Length));
		string s2 = null;
		if (wo.End < 0)
		{
			// A placeholder can sit one past the end of Text, so spaces are added until its Start
			// is reached.
			if (Text.Length < wo.Start)
				s1 += new string(' ', wo.Start - Text.Length);
			s2 = Text.Substring(Math.Min(wo.Start + 1, Text.Length));
		}
		else
		{
			s2 = Text.Substring(wo.End + 1);
		}

		wo.SetValue(value, force_quotes);
		int old_length = Text.Length;
		Text = s1;
		if (wo.IsQuoted == true)
			Text += '"' + wo.Value + '"';
		else
			Text += wo.Value;
		Text += s2;

		int change = Text.Length - old_length;

		// Adjusting start and end offsets for other words
		if (change != 0)
		{
			for (int i = index + 1; i < Words.Count; i++)
			{
				ConWord the_wo = Words[i];
				the_wo.Start += change;
				the_wo.End += change;
			}
		}
	}

	// --------------------------------------------------------------------------
	public void SetMultiWord(int index, string[] vals)
	{
		// Joins values with `/`, so `{"a","b"}` gives `a/b`. An empty array gives an empty value,
		// which GetQuoteFlag writes as `""`.
		StringBuilder sb = new StringBuilder();
		foreach (string val in vals)
		{
			if (sb.Length > 0)
				sb.Append('/');
			sb.Append(val);
		}
		SetWord(index, sb.ToString());
	}

	// --------------------------------------------------------------------------
	public string GetIndent()
	{
		// Returns the leading whitespace, or an empty string when the line has none or consists
		// only of whitespace.
		for (int i = 0; i < Text.Length; i++)
		{
			if (char.IsWhiteSpace(Text[i]) == false)
			{
				if (i > 0)
					return Text.Substring(0, i);
				else
					break;
			}
		}
		return "";
	}

	// --- class data ---------------------------------------------------------
	static char[] MultiValueSplitters = new char[] {'/'};
	/// <summary>
	/// A first word matching any of these marks the line as Flow instead of OtherCode.
	/// </summary>
	static string[] FlowOps = new string[] {
		"var", "const", "if", "endif", "elseif", "else", "while", "endwhile",
		"include", "run",
	};
}
}
