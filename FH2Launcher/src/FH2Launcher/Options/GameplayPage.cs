/*
 * An options page for gameplay settings: the player account and password, clan tag, bots, help and
 * intro movie toggles, map pack updater options and buttons, the screenshot folder and the
 * language. InitData loads values from the Gameplay config and the application settings before
 * attaching change handlers, and PushData saves pending passwords and writes the fields back.
 * Changing the player or the password sets PlayerAccountNeedsVerification. VerifyPlayerAccount,
 * which is separate from VerifyData, then checks the login and may offer to reset controls. The
 * intro movie setting is a counter: -1 means show, 0 means skip, and a positive value counts the
 * launches left before auto-skip.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

using FH2Launcher.Configs;
using FH2Common;
using System.Diagnostics;


namespace FH2Launcher.Options
{
	[System.ComponentModel.DesignerCategory("")]
	class GameplayPage : PageBase
	{
		const string ShowIntroMovieText = "Show intro movie";

		/// <summary>
		/// The flag is set whenever the selected account or its password changes.
		/// VerifyPlayerAccount returns true at once while it is false, and clears it after a
		/// successful check.
		/// </summary>
		bool PlayerAccountNeedsVerification;
		/// <summary>
		/// This is false while UpdatePlayerPassword fills the password box, so
		/// PlayerPassword_OnChange treats that fill as programmatic and records no new password.
		/// </summary>
		bool PlayerPasswordInteractiveChange;

		public override string ModifiedMessage { get { return FH2Launcher.Configs.Gameplay.NeedsSavingMessage; } }


		public GameplayPage(OptionsForm owner, Point location, int width)
			: base(owner, location, width) { }

		public override string ToString()
		{
			return "Gameplay";
		}

		protected override void CreateControls()
		{
			AddGroupBox("Player Account");

			// The accounts are sorted by Id on a copy, and the dummy account is inserted first so
			// it heads the login list.
			var playerAccountsSorted = new List<PlayerAccount>(PlayerAccount.Accounts);

			playerAccountsSorted.Sort((PlayerAccount x, PlayerAccount y) => { return x.Id.CompareTo(y.Id); });
			playerAccountsSorted.Insert(0, PlayerAccount.DummyAccount);

			AddComboBox("PlayerName", "Login as", playerAccountsSorted);
			AddPasswordBox("PlayerPassword", "Password");
			AddTextBox("ClanTag", "Clan tag", 80, 6);

			AddGroupBox("Singleplayer");
			AddNumberBox("BotNumber", "Number of bots", 0, 254, 1, 80);
			// From here the fields are laid out side by side, and the note label after BotSkill is
			// repositioned in PostCreateControls.
			SwitchToTwoColumnMode();
			AddNumberBox("BotSkill", "Bot skill, %", 0, 100, 5, 80);
			// This is placeholder text; the real note text and its position are set in
			// PostCreateControls.
			AddLabel("SingleplayerNote", "Dummy");

			AddGroupBox("Miscellaneous");
			AddCheckBox("ShowInGameHelp", "Show in-game help");
			AddCheckBox("ShowIntroMovie", ShowIntroMovieText);
			// This checkbox exists only in beta builds, so InitData and PushData check IsBeta the
			// same way before touching it.
			if (BetaTest.IsBeta)
				AddCheckBox("BetaQuickSettings", "Beta Quick Settings");

			AddGroupBox("Community Map Pack");
			AddCheckBox("CMPEnable", "Check for Community Map Pack Updates on launch");
			AddButton("RunCMPUpdater", "Run Community Map Pack Updater", ButtonRunCMP_Click, 90);
			AddButton("RepairCMPUpdater", "Install / Repair Community Map Pack Updater", ButtonRepairCMP_Click, 90);
			AddButton("RemoveCMPUpdater", "Remove Community Map Pack Updater", ButtonRemoveCMPUpdater_Click, 90);

			AddGroupBox("CMP Gaming FH2 Tournament");
			AddCheckBox("CMPTEnable", "Check for CMP Gaming Tournament Map Updates on launch");
			AddButton("CMPINFO", "Information about CMP Gaming", ButtonCMPInfo_Click, 90);

			AddGroupBox("Screenshots");
			AddButton("Screenshots", "Open Screenshot Directory", ButtonScreenshots_Click , 90);

			AddGroupBox("Language");
			AddComboBox("Language", "Change Language", I18N.supportedLangNames);

		}

		protected override void PostCreateControls()
		{
			var lblSingleplayerNote = GetFieldByName("SingleplayerNote").PrimaryControl as Label;
			var numBots = GetFieldByName("BotNumber").PrimaryControl;
			var numSkillLvl = GetFieldByName("BotSkill").PrimaryControl;

			// This keeps the right edge the note could reach in its original spot, so moving it
			// right narrows it instead of widening the block. For example, Left 20 and max width
			// 400 give 420; with BotSkill's right edge at 200, newLeft is 214 and the new max
			// width is 206.
			int origMaxWidth = lblSingleplayerNote.Left + (lblSingleplayerNote.MaximumSize.Width);
			int newLeft = numSkillLvl.Right + 17 - 3;

			lblSingleplayerNote.Text = "Note: the bot skill to the left overrides in-game settings both for local Co-op and for Singleplayer.";
			lblSingleplayerNote.Left = newLeft;
			lblSingleplayerNote.Top = numBots.Top;
			lblSingleplayerNote.MaximumSize = new Size(origMaxWidth - newLeft, 200);
		}

		protected override void InitData()
		{
			IsModified = FH2Launcher.Configs.Gameplay.NeedsSaving;
			PlayerAccountNeedsVerification = false;
			PlayerPasswordInteractiveChange = true;

			PlayerAccount.ResetTemporaryPasswords();

			var defaultPlayerAccount = FH2Launcher.Configs.Gameplay.DefaultPlayerAccount;
			// With no default account, the dummy account is chosen and stored in the config, and
			// the page is marked both modified and in need of verification.
			if (defaultPlayerAccount == null) {
				defaultPlayerAccount = PlayerAccount.DummyAccount;
				FH2Launcher.Configs.Gameplay.DefaultPlayerAccount = defaultPlayerAccount;
				PlayerAccountNeedsVerification = true;
				IsModified = true;
			}
			else if (Program.Settings.LeaningWarnShow
					&& PlayerAccount.IsDummy(defaultPlayerAccount) == false
					&& defaultPlayerAccount.HasLeaningAssigned() == false) {
				// A real account with unassigned leaning controls also needs verification while
				// the leaning warning is enabled, so that VerifyPlayerAccount can offer to reset
				// them.
				PlayerAccountNeedsVerification = true;
			}

			this["PlayerName"] = defaultPlayerAccount;
			AttachFieldValueChangeEvent("PlayerName", PlayerName_OnChange);

			// This runs after PlayerName is set, because it reads the config's default account,
			// which by this point is never null.
			UpdatePlayerPassword();
			AttachFieldValueChangeEvent("PlayerPassword", PlayerPassword_OnChange);

			this["ClanTag"] = FH2Launcher.Configs.Gameplay.ClanTag;
			this["BotNumber"] = FH2Launcher.Configs.Gameplay.BotNumber;
			this["BotSkill"] = FH2Launcher.Configs.Gameplay.BotSkill;
			this["ShowInGameHelp"] = FH2Launcher.Configs.Gameplay.ShowIngameHelp;
			if (BetaTest.IsBeta)
				this["BetaQuickSettings"] = FH2Launcher.Configs.Gameplay.BetaQuickSettings;

			this["CMPEnable"] = Properties.Settings.Default.CMPEnable;
			this["CMPTEnable"] = Properties.Settings.Default.CMPTEnable;


			int introCounter = FH2Launcher.Configs.Gameplay.SkipIntroMovieCounter;
			var fieldIntro = GetFieldByName("ShowIntroMovie");
			// Any nonzero counter shows the box as checked: -1 means always show, and a positive
			// value means the number of launches left.
			fieldIntro.Value = introCounter != 0;
			fieldIntro.AttachValueChangeEvent(ShowIntroMovie_OnChange);
			// When launches remain, the caption gets the count appended with a singular or plural
			// noun.
			if (introCounter > 0) {
				fieldIntro.PrimaryControl.Text = $"{ShowIntroMovieText}" +
						" (" + $"{introCounter.GetNumberWithNoun("game launch", "game launches")}" +
						" left before auto-skip" + ")";
			}

			// language
			this["Language"] = FH2Launcher.Configs.Gameplay.Language.NativeName;
		}

		public override void PushData()
		{
			// Only accounts with a password typed on this page, meaning NewPassword is not null,
			// have it saved. The others keep their stored password.
			foreach (var account in PlayerAccount.Accounts) {
				if (account.NewPassword == null)
					continue;
				account.SavePassword(account.NewPassword);
			}

			FH2Launcher.Configs.Gameplay.ClanTag = this["ClanTag"].ToString();
			FH2Launcher.Configs.Gameplay.BotNumber = (int)this["BotNumber"];
			FH2Launcher.Configs.Gameplay.BotSkill = (int)this["BotSkill"];
			FH2Launcher.Configs.Gameplay.ShowIngameHelp = (bool)this["ShowInGameHelp"];
			if (BetaTest.IsBeta)
				FH2Launcher.Configs.Gameplay.BetaQuickSettings = (bool)this["BetaQuickSettings"];

			Properties.Settings.Default.CMPEnable = (bool)this["CMPEnable"];
			Properties.Settings.Default.CMPTEnable = (bool)this["CMPTEnable"];

			// languages
			Gameplay.Language = I18N.GetLangByNativeName(this["Language"] as string);
		}

		public override bool VerifyData()
		{
			// Any double quote in the clan tag fails the check, and the error is shown on the
			// ClanTag field.
			if (this["ClanTag"].ToString().IndexOf('"') >= 0) {
				OnControlError("ClanTag", "Clan tag should not contain double quotes (\").");
				return false;
			}
			return true;
		}

		/// <summary>
		/// The dummy account skips every check. An online account needs a non-empty password and a
		/// login check that does not return Error. An offline account needs the user to accept a
		/// warning. Each failure returns false and leaves the flag set.
		/// </summary>
		public bool VerifyPlayerAccount()
		{
			if (!PlayerAccountNeedsVerification)
				return true;

			var playerAccount = this["PlayerName"] as PlayerAccount;

			if (!PlayerAccount.IsDummy(playerAccount)) {
				if (playerAccount.IsOnline) {
					if (String.IsNullOrEmpty(playerAccount.GetPassword())) {
						OnControlError("PlayerPassword", "Please enter the player account's password.");
						return false;
					}
					else if (GameSpy.VerifyLogin(Owner, playerAccount, false) == GameSpy.VerifyResult.Error) {
						// The null message still marks the password field as failed after the
						// login check reports Error.
						OnControlError("PlayerPassword", null);
						return false;
					}
				}
				else {
					var msgBox = new CustomMessageBox(Owner) {
						Text = "Due to limitations of Battlefield 2, auto-login doesn't work for offline accounts.\n" +
						"That means that you'll see the login screen on launch anyway.",
						IconType = CustomMessageBoxIcons.WARNING
					};
					msgBox.AddButton("Ignore");
					msgBox.AddButton("Cancel", true);

					// Only the first button (Ignore) lets the check continue; Cancel, or closing
					// the box, fails it on PlayerName.
					if (msgBox.Show() != CustomMessageBox.ButtonIndex.Btn0) {
						OnControlError("PlayerName", null);
						return false;
					}
				}

				// This is asked for online and offline accounts once the login checks pass. Yes
				// resets the controls, Don't ask again turns the warning off, and Later changes
				// nothing. No answer fails verification.
				if (Program.Settings.LeaningWarnShow
						&& !playerAccount.HasLeaningAssigned()) {
					var msgBox = new CustomMessageBox(Owner) {
						Text = "Selected profile has leaning controls unassigned.\n\n" +
						"Would you like to reset controls to the default recommended settings?",
						IconType = CustomMessageBoxIcons.QUESTION
					};
					msgBox.AddButton("Yes");
					msgBox.AddButton("Later");
					msgBox.AddButton("Don't ask again");

					var ret = msgBox.Show();
					if (ret == CustomMessageBox.ButtonIndex.Btn0)
						playerAccount.ResetControlsToDefault();
					else if (ret == CustomMessageBox.ButtonIndex.Btn2)
						Program.Settings.LeaningWarnShow = false;
				}
			}

			// The dummy account also reaches this point, skipping every check.
			PlayerAccountNeedsVerification = false;
			return true;
		}

		#region Internal
		/// <summary>
		/// The account is read from the config rather than from the combo box, so
		/// PlayerName_OnChange has to store the selection before calling this.
		/// </summary>
		void UpdatePlayerPassword()
		{
			var fieldPassword = GetFieldByName("PlayerPassword");

			PlayerPasswordInteractiveChange = false;

			var playerAccount = FH2Launcher.Configs.Gameplay.DefaultPlayerAccount;

			// For offline accounts the password box is emptied and disabled.
			if (playerAccount.IsOnline) {
				string password = playerAccount.GetPassword() ?? "";
				fieldPassword.Value = password;
				fieldPassword.Enable();
			}
			else {
				fieldPassword.Value = "";
				fieldPassword.Disable();
			}

			PlayerPasswordInteractiveChange = true;
		}

		void PlayerName_OnChange(object sender, EventArgs e)
		{
			FH2Launcher.Configs.Gameplay.DefaultPlayerAccount = this["PlayerName"] as PlayerAccount;
			UpdatePlayerPassword();
			PlayerAccountNeedsVerification = true;
		}

		void PlayerPassword_OnChange(object sender, EventArgs e)
		{
			if (PlayerPasswordInteractiveChange) {
				var playerAccount = this["PlayerName"] as PlayerAccount;
				// Typed text becomes the pending password only for online accounts, and PushData
				// later saves it. Offline accounts are still marked for verification.
				if (playerAccount.IsOnline)
					playerAccount.NewPassword = this["PlayerPassword"].ToString();

				PlayerAccountNeedsVerification = true;
			}
		}

		void ShowIntroMovie_OnChange(object sender, EventArgs e)
		{
			var chkbox = (sender as CheckBox);

			// Reset caption text if counter had nonzero value before clicking the checkbox.
			if (FH2Launcher.Configs.Gameplay.SkipIntroMovieCounter > 0)
				chkbox.Text = ShowIntroMovieText;

			// A checked box sets the counter to -1, which always shows the movie. An unchecked box
			// sets it to 0, which skips the movie and drops any remaining count.
			if (chkbox.Checked)
				FH2Launcher.Configs.Gameplay.SkipIntroMovieCounter = -1;
			else
				FH2Launcher.Configs.Gameplay.SkipIntroMovieCounter = 0;
		}

		#endregion /* Internal */

		private void ButtonRunCMP_Click(object sender, EventArgs e)
		{
			CMPUpdater updater = new CMPUpdater();
			updater.RunUpdater();
		}

		private void ButtonRepairCMP_Click(object sender, EventArgs e)
		{
			CMPUpdater updater = new CMPUpdater();
			updater.RepairOrInstallUpdater();
			updater.CheckUpdaterUpdates();
		}

		private void ButtonRemoveCMPUpdater_Click(object sender, EventArgs e)
		{
			// Both update checks are turned off in the fields and in the settings before the
			// updater is removed.
			this["CMPEnable"] = false;
			this["CMPTEnable"] = false;
			Properties.Settings.Default.CMPEnable = false;
			Properties.Settings.Default.CMPTEnable = false;

			CMPUpdater updater = new CMPUpdater();
			updater.RemoveUpdater();
		}

		private void ButtonCMPInfo_Click(object sender, EventArgs e)
		{
			Process.Start("https://cmp-gaming.com");
		}

		private void ButtonScreenshots_Click(object sender, EventArgs e)
		{
			// The screenshots folder sits under the local application data directory and is opened
			// in the file explorer only if it exists.
			string expandedPath = Environment.ExpandEnvironmentVariables(@"%localappdata%\Forgotten Hope 2\Screenshots");

			if (Directory.Exists(expandedPath))
			{
				// The path is escaped as a single command-line argument because it contains
				// spaces.
				Process.Start("explorer.exe", expandedPath.EscapeCommandLineArg());
			}
			else
			{
				Console.WriteLine("The directory does not exist: " + expandedPath);
			}
		}

	}
}
