/*
 * Keeps the updater-related settings and runs the flow that checks the local install, fetches the
 * latest mod version from the server and starts an external updater. The settings properties wrap
 * Program.Settings, and some getters raise NeedsSaving when a stored value cannot be decrypted or
 * is out of range. VerifyLocalCopy first inspects files on disk and offers Repair when the install
 * is missing, incomplete or unreadable. Otherwise it compares the local version with one fetched
 * by a BusyForm background worker. Both Repair and an accepted update end in LaunchUpdater, which
 * copies the updater to a per-user folder and starts it with positional arguments. In beta builds,
 * requests carry the beta credentials, and a 401 reply comes back as a null result.
 */
using System;
using System.Configuration;
using System.ComponentModel;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;

using FH2Common;
using FH2Launcher.Options;

namespace FH2Launcher.Configs
{
	public static class Update
	{
		/// <summary>
		/// Set by the BetaPassword and MaxUploadSpeed getters and by NeedsUserAttention. Cleared
		/// only by OnSettingsSaved.
		/// </summary>
		public static bool NeedsSaving = false;
		public static string NeedsSavingMessage = null;

		private const string BetaAccountUnauthorizedMessage = "The beta account's login or password is incorrect.\n\n" +
			"Check your beta account credentials in the options.";

		public static string BetaLogin
		{
			get { return Program.Settings.BetaLogin; }
		}

		public static string BetaPassword
		{
			get
			{
				// The password is decrypted on every read, using the login. A null result raises
				// NeedsSaving, and "" is returned so callers never get null.
				var pass = StrUtils.DecryptUserPassword(Program.Settings.BetaLogin, Program.Settings.BetaPassword);
				if (pass == null)
				{
					NeedsSaving = true;
					pass = "";
				}
				return pass;
			}
		}

		public static void SetBetaAccount(string betaLogin, string betaPassword)
		{
			Program.Settings.BetaLogin = betaLogin;
			// Stores the password encrypted together with this login; BetaPassword decrypts it
			// with the same pair.
			Program.Settings.BetaPassword = StrUtils.EncryptUserPassword(betaLogin, betaPassword);
		}

		public static bool CheckForUpdatesOnStartup
		{
			get { return Program.Settings.CheckForUpdatesOnStartup; }
			set { Program.Settings.CheckForUpdatesOnStartup = value; }
		}

		public static bool UseFhUpdaterNew
		{
			// The setter always stores the value, but the getter reports true only in beta builds.
			get { return BetaTest.IsBeta && Program.Settings.UseFhUpdaterNew; }
			set { Program.Settings.UseFhUpdaterNew = value; }
		}

		public static string UpdaterExe
		{
			// Decides both which executable LaunchUpdater checks and copies, and its name in error
			// messages.
			get { return UseFhUpdaterNew ? "FH2UpdaterNew.exe" : "FH2Updater.exe"; }
		}

		public const int MIN_MAX_UPLOAD_SPEED = 5;
		public const int MAX_MAX_UPLOAD_SPEED = (1024 * 1024);
		public const int UNLIMITED_UPLOAD_SPEED = 0;

		public static int MaxUploadSpeed
		{
			get
			{
				var val = Program.Settings.MaxUploadSpeed;
				// Zero means unlimited and skips normalization. Any other value goes through
				// NormalizeInt with bounds 5 and 1024*1024. If that changes the value, the
				// corrected value is returned while the stored setting stays as it is.
				var normVal = val == UNLIMITED_UPLOAD_SPEED ? val : ConfigHelper.NormalizeInt(val, MIN_MAX_UPLOAD_SPEED, MAX_MAX_UPLOAD_SPEED);

				// If not match then normalize it. (Do not write it to the settings file.)
				if (normVal != val)
					NeedsSaving = true;
				return normVal;
			}
			set { Program.Settings.MaxUploadSpeed = value; }
		}


		/// <summary>
		/// The order matters. Missing beta credentials are reported first; reading BetaPassword can
		/// itself raise NeedsSaving.
		/// </summary>
		public static bool NeedsUserAttention()
		{
			NeedsSavingMessage = null;

			if (NeedsSaving) return true;

			if (BetaTest.IsBeta)
			{
				if (StrUtils.IsEmpty(BetaLogin) || StrUtils.IsEmpty(BetaPassword))
				{
					NeedsSaving = true;
					return true;
				}
			}

			// Read only for the side effect of the getter, which raises NeedsSaving when the
			// stored speed is out of range.
			var uploadSpeed = Update.MaxUploadSpeed;

			if (NeedsSaving) return true;

			return false;
		}

		public static void OnSettingsSaved()
		{
			NeedsSaving = false;
		}

		/// <summary>
		/// Returns the version string. It returns null on cancellation, with e.Cancel set, and on a
		/// beta 401 reply, without e.Cancel, which lets callers tell the two apart. Other download
		/// failures are rethrown out of the worker.
		/// </summary>
		private static object GetLatestModVersionWorker(BackgroundWorker worker, DoWorkEventArgs e)
		{
			var webClient = new WebClient();
			if (BetaTest.IsBeta)
				webClient.Credentials = new NetworkCredential(BetaLogin, BetaPassword);

			string versionString = null;
			try
			{
				if (webClient.DownloadString(ServiceUrls.VersionCheckScript, worker, ref versionString) == WebClientAsyncResult.Canceled)
				{
					e.Cancel = true;
					return null;
				}
			}
			catch (WebException webEx)
			{
				if (BetaTest.IsBeta && webEx.Status == WebExceptionStatus.ProtocolError)
				{
					var resp = webEx.Response as HttpWebResponse;
					if (resp != null && resp.StatusCode == HttpStatusCode.Unauthorized)
						return null;
				}

				throw;
			}

			if (versionString == null)
				throw new Exception("Failed to get the current mod version.");

			// Trimmed before validation, so surrounding whitespace or a trailing newline from the
			// server is accepted. A value such as "2.5.123" passes, while extra text throws with
			// the received string.
			versionString = versionString.Trim();

			var verRegex = new Regex(@"\A\d.\d.\d{3}$", RegexOptions.IgnoreCase);
			if (!verRegex.Match(versionString).Success)
				throw new Exception(string.Format("The version number received from the update server is invalid:\n{0}", versionString));

			return versionString;
		}

		private static BusyFormResult StartGetLatestModVersionWorker(Form owner, string title, string cancelButtonText)
		{
			return BusyForm.Start(owner, GetLatestModVersionWorker, null, title, false, cancelButtonText);
		}

		private enum LocalCopyCheckReturnValues
		{
			Success,
			NotInstalled,
			UpdateNotFinished,
			Corrupted,
		}

		/// <summary>
		/// The checks run in order. A missing game executable or mod directory means NotInstalled.
		/// If the description file is missing, an empty directory means NotInstalled, and one that
		/// still holds files means UpdateNotFinished. A description that yields no version means
		/// Corrupted. localVersion is set only on Success.
		/// </summary>
		private static LocalCopyCheckReturnValues InternalVerifyLocalCopy(out string localVersion)
		{
			localVersion = null;

			var fhExePath = PathHelper.FhExePath;
			var fhModDirPath = PathHelper.FhModDirPath;

			// FH or Mod directory not found.
			if (!File.Exists(fhExePath) || !Directory.Exists(fhModDirPath))
				return LocalCopyCheckReturnValues.NotInstalled;

			// Mod directory is empty or the description file is not found.
			var modDescPath = PathHelper.FhModDescPath;
			if (!File.Exists(modDescPath))
			{
				var fhModDir = new DirectoryInfo(fhModDirPath);
				// GetFiles counts only top-level files, so a directory holding nothing but
				// subfolders counts as empty.
				if (fhModDir.GetFiles().Count() == 0)
					return LocalCopyCheckReturnValues.NotInstalled;
				else
					return LocalCopyCheckReturnValues.UpdateNotFinished;
			}

			// The description file could not be parsed.
			var localVer = ModDescReader.GetLocalVersion(modDescPath);
			if (String.IsNullOrEmpty(localVer))
				return LocalCopyCheckReturnValues.Corrupted;

			localVersion = localVer;
			return LocalCopyCheckReturnValues.Success;
		}

		/// <summary>
		/// Returns true only after the updater process has been started. Every failure is reported
		/// to the user, except a declined elevation prompt, and then returns false.
		/// </summary>
		private static bool LaunchUpdater(Form owner, string latestVersion)
		{
			string errMsg = null;

			string updaterExeName = UpdaterExe;
			try
			{
				// Check whether the updater exists. (It should be in the installation's bin directory.)
				if (!File.Exists(PathHelper.GetUpdaterExePath(updaterExeName)))
				{
					Program.Report(owner, String.Format("{0} was not found in:\n{1}", updaterExeName, PathHelper.FhBinDirPath), CustomMessageBoxIcons.ERROR);
					return false;
				}

				// Determine launcher %APPDATA% path.
				var launcherAppDataFolderPath = PathHelper.CutLastParts(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath, 3);
				var updaterLocalPath = Path.Combine(launcherAppDataFolderPath, "updater");
				// Create the launcher's updater personal directory, if not created yet.
				PathHelper.CreateDirectoryIfNotExists(updaterLocalPath);
				// Copy updater executable and its required files to the updater's personal directory.
				var updaterPath = PathHelper.CopyBinaries(PathHelper.FhBinDirPath, updaterLocalPath, updaterExeName);

				// Prepare the command-line argument string for the updater.
				var cmdLineSB = new StringBuilder();
				// The arguments are positional: --update, game path, version, upload speed, proxy
				// flag as 1 or 0, encrypted beta credentials (beta builds only), and finally the
				// launcher's own extra arguments.
				cmdLineSB.Append("--update");
				cmdLineSB.Append(' ');
				cmdLineSB.Append(PathHelper.BfPath.EscapeCommandLineArg());
				cmdLineSB.Append(' ');
				cmdLineSB.Append(latestVersion.EscapeCommandLineArg());
				cmdLineSB.Append(' ');
				cmdLineSB.Append(MaxUploadSpeed.ToStr());
				cmdLineSB.Append(' ');
				cmdLineSB.Append(Program.Settings.UseGameSpyProxy == true ? 1 : 0);
				if (BetaTest.IsBeta)
				{
					cmdLineSB.Append(' ');
					// Login and password are joined by a newline into one string and encrypted
					// with a fixed key string before being passed on the command line.
					var loginStr = StrUtils.Encrypt("FH2Updater.exe",
					                                String.Format("{0}\n{1}", BetaLogin, BetaPassword),
					                                true);
					cmdLineSB.Append(loginStr.EscapeCommandLineArg());
				}

				var additionalArgs = Program.GetLauncherCommandLineArgs(false);
				if (!String.IsNullOrEmpty(additionalArgs))
				{
					cmdLineSB.Append(' ');
					cmdLineSB.Append(additionalArgs);
				}

				// Start the copied updater.
				var processStartInfo = new ProcessStartInfo(updaterPath, cmdLineSB.ToString()) { WorkingDirectory = updaterLocalPath };
				Process updaterProc;
				try
				{
					updaterProc = Process.Start(processStartInfo);
				}
				catch (Win32Exception ex)
				{
					// 1223 = ERROR_CANCELLED (the user declined the elevation prompt).
					if (ex.NativeErrorCode != 1223)
					{
						Program.ReportError(owner, "launching " + updaterExeName, ex.Message);
					}
					return false;
				}
				BringToFrontHelper.BringProcessToFront(updaterProc);
				return true;
			}
			catch (IOException ioEx) { errMsg = ioEx.Message; }
			catch (UnauthorizedAccessException uaEx) { errMsg = uaEx.Message; }
			if (errMsg != null)
			{
				Program.Report(owner, errMsg, CustomMessageBoxIcons.ERROR);
				return false;
			}

			return true;
		}

		/// <summary>
		/// The loop repeats only when a beta login fails and the user then confirms the options
		/// dialog with OK. Errors, cancellation and a declined prompt give FatalError. An options
		/// dialog closed with Abort gives UpdateInitiated. NoUpdates means a version was obtained
		/// into latestVersion. Without an owner form, the prompts offer Ignore or Skip during an
		/// update check and Cancel otherwise.
		/// </summary>
		private static UpdaterReturnValues GetLatestModVersion(Form owner, bool isCheckForUpdates, ref string latestVersion)
		{
			string taskName = isCheckForUpdates ? "checking for updates" : "retrieving the latest version of the mod";
			string cancelButtonText = (owner == null && isCheckForUpdates) ? "Skip" : "Cancel";

			BusyFormResult result;
			while (true)
			{
				result = StartGetLatestModVersionWorker(owner, taskName.UppercaseFirst(), cancelButtonText);

				// Show error when control returns while there is an error.
				if (result.ErrorMessage != null)
				{
					var msgBox = new CustomMessageBox(owner) { Text = StrUtils.FormatError(taskName, result.ErrorMessage), IconType = CustomMessageBoxIcons.ERROR };
					if (owner == null)
					{
						if (isCheckForUpdates)
						{
							msgBox.IconType = CustomMessageBoxIcons.WARNING;
							msgBox.AddButton("Ignore");
						}
						else
							msgBox.AddButton("Cancel");
					}
					else
					{
						msgBox.IconType = CustomMessageBoxIcons.ERROR;
						msgBox.AddButton("Close");
					}
					msgBox.Show();
					return UpdaterReturnValues.FatalError;
				}

				// The operation has been cancelled.
				if (result.Cancelled)
				{
					return UpdaterReturnValues.FatalError;
				}

				// If beta account verification has failed from the update server.
				if (BetaTest.IsBeta && result.Result == null)
				{
					var msgBox = new CustomMessageBox(owner) { Text = StrUtils.FormatError(taskName, BetaAccountUnauthorizedMessage), IconType = CustomMessageBoxIcons.ERROR };
					if (owner != null)
					{
						msgBox.AddButton("Close");
						msgBox.Show();
						return UpdaterReturnValues.FatalError;
					}
					
					// Optionally, the user can open the options form to correct the beta account.
					msgBox.AddButton("Options", true);
					if (isCheckForUpdates)
					{
						msgBox.IconType = CustomMessageBoxIcons.WARNING;
						msgBox.AddButton("Ignore");
					}
					else
						msgBox.AddButton("Cancel");

					// Btn0 is the first button added, which is Options.
					if (msgBox.Show() != CustomMessageBox.ButtonIndex.Btn0)
						return UpdaterReturnValues.FatalError;

					var optionsForm = new OptionsForm(null);
					var dialogResult = optionsForm.ShowDialog();

					// OK retries the request with the edited credentials.
					if (dialogResult == DialogResult.OK)
						continue;
					if (dialogResult == DialogResult.Abort)
						return UpdaterReturnValues.UpdateInitiated;

					return UpdaterReturnValues.FatalError;
				}

				break;
			}

			latestVersion = result.Result.ToString();
			// An empty version is rejected only when repairing. During an update check,
			// VerifyLocalCopy then skips the comparison.
			if (!isCheckForUpdates && StrUtils.IsEmpty(latestVersion))
			{
				var msgBox = new CustomMessageBox(owner) { Text = StrUtils.FormatError(taskName, "The server returned an invalid version number."), IconType = CustomMessageBoxIcons.ERROR };
				msgBox.AddButton(owner == null ? "Cancel" : "Close");
				msgBox.Show();
				return UpdaterReturnValues.FatalError;
			}

			return UpdaterReturnValues.NoUpdates;
		}

		/// <summary>
		/// A failed version check is turned into NoUpdates, so it does not stop the caller. Install
		/// problems, however, return FatalError unless the user accepts the repair.
		/// </summary>
		public static UpdaterReturnValues VerifyLocalCopy(Form owner, bool checkForUpdates)
		{
			string localVersion;
			var result = InternalVerifyLocalCopy(out localVersion);
			if (result != LocalCopyCheckReturnValues.Success)
			{
				string question = null, continueButton = null;
				switch (result)
				{
					case LocalCopyCheckReturnValues.NotInstalled:
						question = String.Format("{0} is not installed in {1}.\n\nDo you want to download and install {0}?", Application.ProductName, PathHelper.BfPath);
						continueButton = "Download";
						break;
					case LocalCopyCheckReturnValues.UpdateNotFinished:
						question = "The previous update or repair has not been finished.\n\nDo you want to resume update?";
						continueButton = "Resume Update";
						break;
					case LocalCopyCheckReturnValues.Corrupted:
						question = String.Format("It appears, the local installation of {0} is corrupted.\n\nDo you want to repair the installation?", Application.ProductName);
						continueButton = "Repair";
						break;
				}

				var msgBox = new CustomMessageBox(owner) { Text = question, IconType = CustomMessageBoxIcons.WARNING };
				msgBox.AddButton(continueButton);
				msgBox.AddButton("Cancel");
				if (msgBox.Show() == CustomMessageBox.ButtonIndex.Btn0)
					return Repair(owner);
				else
					return UpdaterReturnValues.FatalError;
			}

			if (checkForUpdates)
			{
				string latestVersion = null;

				switch (GetLatestModVersion(owner, true, ref latestVersion))
				{
					case UpdaterReturnValues.FatalError:
						return UpdaterReturnValues.NoUpdates;
					case UpdaterReturnValues.UpdateInitiated:
						return UpdaterReturnValues.UpdateInitiated;
				}

				// This is plain string inequality, so a server version lower than the local one
				// also prompts. For example, local "2.5.124" against server "2.5.123".
				if (!StrUtils.IsEmpty(latestVersion) && latestVersion != localVersion)
				{
					var msgBox = new CustomMessageBox(owner) { Text = String.Format("New {0} version of {1} is available.\n\nDo you want to update?", latestVersion, Application.ProductName), IconType = CustomMessageBoxIcons.QUESTION };
					msgBox.AddButton("Update");
					msgBox.AddButton("Don't Update");
					if (msgBox.Show() == CustomMessageBox.ButtonIndex.Btn0 && LaunchUpdater(owner, latestVersion))
						return UpdaterReturnValues.UpdateInitiated;
				}
				else if (owner != null)
				{
					// Shown only when an owner form exists; without one, an up-to-date result
					// stays silent.
					Program.Report(owner, String.Format("Your copy of {0} is up to date.", Application.ProductName), CustomMessageBoxIcons.INFORMATION);
				}
			}

			return UpdaterReturnValues.NoUpdates;
		}

		/// <summary>
		/// Fetches the server version and starts the updater without comparing it to the local
		/// version.
		/// </summary>
		public static UpdaterReturnValues Repair(Form owner)
		{
			string latestVersion = null;

			switch (GetLatestModVersion(owner, false, ref latestVersion))
			{
				case UpdaterReturnValues.FatalError:
					return UpdaterReturnValues.FatalError;
				case UpdaterReturnValues.UpdateInitiated:
					return UpdaterReturnValues.UpdateInitiated;
			}

			if (LaunchUpdater(owner, latestVersion))
				return UpdaterReturnValues.UpdateInitiated;
			else
				return UpdaterReturnValues.FatalError;
		}

		/// <summary>
		/// Returns true on success, on Skip (a cancelled worker), or when the user picks Ignore
		/// after an error. Returns false on a rejected login or when Cancel is chosen.
		/// </summary>
		public static bool VerifyBetaAccount(Form owner)
		{
			var result = StartGetLatestModVersionWorker(owner, "Verifying beta account", "Skip");

			if (result.ErrorMessage != null)
			{
				var msgBox = new CustomMessageBox(owner) { Text = StrUtils.FormatError("verifying beta account credentials", result.ErrorMessage), IconType = CustomMessageBoxIcons.WARNING };
				msgBox.AddButton("Ignore", true);
				msgBox.AddButton("Cancel");
				return msgBox.Show() == CustomMessageBox.ButtonIndex.Btn0;
			}

			// The !Cancelled check keeps a skipped check, whose result is also null, from being
			// reported as a wrong login.
			if (!result.Cancelled && result.Result == null)
			{
				var msgBox = new CustomMessageBox(owner) { Text = BetaAccountUnauthorizedMessage, IconType = CustomMessageBoxIcons.ERROR };
				msgBox.AddButton("Cancel");
				msgBox.Show();
				return false;
			}

			return true;
		}
	}
}
