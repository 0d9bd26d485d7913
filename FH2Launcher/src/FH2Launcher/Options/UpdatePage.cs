/*
 * Options page for updating and repairing, with a beta account group that exists only when
 * BetaTest.IsBeta. Each private property reads or writes one named field through the base indexer.
 * InitData copies values from Configs.Update (and the new-updater flag from Program.Settings) into
 * the controls, VerifyData checks them, and PushData writes them back to Configs.Update. A stored
 * upload speed of zero means no limit: it loads as an unchecked limit box, and an unchecked box
 * pushes zero. Editing either beta credential flags the account for VerifyBetaAccount, and the
 * check and repair buttons first offer to save pending changes.
 */
using FH2Launcher.Configs;
using FH2Common;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FH2Launcher.Options
{
    [DesignerCategory("")]
    class UpdatePage : PageBase
    {
        /// <summary>
        /// Lowest limit in KB/sec accepted while limiting is on; the number box itself allows 0 to
        /// 1048576.
        /// </summary>
        private const int MinUploadSpeed = 5;

        /// <summary>
        /// Set by credential edits; cleared by InitData and by a successful verification.
        /// </summary>
        private bool BetaAccountNeedsVerification;

        private string BetaLogin
        {
            get { return this["BetaLogin"].ToString(); }
            set { this["BetaLogin"] = value; }
        }

        private string BetaPassword
        {
            get { return this["BetaPassword"].ToString(); }
            set { this["BetaPassword"] = value; }
        }

        private bool CheckForUpdatesOnStartup
        {
            get { return (bool)this["CheckForUpdatesOnStartup"]; }
            set { this["CheckForUpdatesOnStartup"] = value; }
        }

        private bool LimitUploadSpeed
        {
            get { return (bool)this["LimitUploadSpeed"]; }
            set { this["LimitUploadSpeed"] = value; }
        }

        private int MaxUploadSpeed
        {
            get { return (int)this["MaxUploadSpeed"]; }
            set { this["MaxUploadSpeed"] = value; }
        }

        private bool UseFhUpdaterNew
        {
            get { return (bool)this["UseFhUpdaterNew"]; }
            set { this["UseFhUpdaterNew"] = value; }
        }

        public override string ModifiedMessage
        {
            get { return FH2Launcher.Configs.Update.NeedsSavingMessage; }
        }

        public UpdatePage(OptionsForm owner, Point location, int width)
            : base(owner, location, width)
        {
        }

        public override string ToString()
        {
            return "Update / Repair";
        }

        protected override void CreateControls()
        {
            if (BetaTest.IsBeta)
            {
                AddGroupBox($"Beta Account ({ServiceUrls.BetaHostName})");

                AddTextBox("BetaLogin", "Login");
                // Attached during CreateControls, so this handler is already live while InitData
                // writes the credentials.
                AttachFieldValueChangeEvent("BetaLogin", new EventHandler(BetaAccountCredentials_OnChange));

                AddPasswordBox("BetaPassword", "Password");
                AttachFieldValueChangeEvent("BetaPassword", new EventHandler(BetaAccountCredentials_OnChange));

                // Placeholder text, replaced in PostCreateControls once the text box position is
                // known.
                AddLabel("BetaNote", "Dummy");
            }

            AddGroupBox("Update and Repair");

            AddCheckBox("CheckForUpdatesOnStartup", "Check for updates on startup");

            if (BetaTest.IsBeta)
            {
                AddCheckBox("UseFhUpdaterNew", "Use the new FH2Updater (beta only)");
            }

            CheckBox limitUploadSpeedBox = AddCheckBox("LimitUploadSpeed", "Limit upload speed to other downloaders to, KB/sec:");
            // Toggling the limit check box enables or disables the speed box.
            AttachFieldValueChangeEvent("LimitUploadSpeed", new EventHandler(LimitUploadSpeed_OnChange));
            NumericUpDown maxUploadSpeedBox = AddNumberBox("MaxUploadSpeed", null, 0, 1024*1024, 1, 80);
            // Puts the speed box on the check box's row, just right of the check box's text. The
            // check box is then moved down by half the height difference to centre it, e.g. box 20
            // and check box 17 gives an offset of 1 with integer division.
            maxUploadSpeedBox.Left = limitUploadSpeedBox.Left + limitUploadSpeedBox.PreferredSize.Width + 1;
            int checkBoxTop = limitUploadSpeedBox.Top;
            maxUploadSpeedBox.Top = checkBoxTop;
            limitUploadSpeedBox.Top = checkBoxTop + (maxUploadSpeedBox.Height - limitUploadSpeedBox.Height)/2;

            Button checkForUpdatesButton = AddButton("CheckForUpdates", "Check for updates", new EventHandler(ButtonCheckForUpdates_Click), 90);
            Button repairButton = AddButton("Repair", "Repair", new EventHandler(ButtonRepair_Click), 90);
            // Passes both buttons to DialogBase.LeftAlignButtons, using the first button's left
            // edge and its top shifted down 8 pixels.
            DialogBase.LeftAlignButtons(new Button[] { checkForUpdatesButton, repairButton }, checkForUpdatesButton.Left, checkForUpdatesButton.Top + 8);
        }

        /// <summary>
        /// Runs after the boxes have placed their controls, so the login box's Left and Width are
        /// final here.
        /// </summary>
        protected override void PostCreateControls()
        {
            if (BetaTest.IsBeta)
            {
                Label lb = GetFieldByName("BetaNote").PrimaryControl as Label;
                TextBox tb = GetFieldByName("BetaLogin").PrimaryControl as TextBox;

                lb.Text = $"Note: enter the same login and password you use to access the files on {ServiceUrls.BetaHostName}, for example, when downloading patches manually.";
                // The net offset is tb.Left - 2, and the width cap of tb.Width + 6 makes the note
                // wrap near the text box's width, e.g. a 200-wide box gives a 206 cap.
                lb.Left = tb.Left - 3;
                lb.Left += 1;
                lb.Top += 4;
                lb.MaximumSize = new Size(tb.Width + 2 * 3, 200);
            }
        }

        protected override void InitData()
        {
            // Starts from the config's unsaved flag, so the page can count as modified before any
            // edit.
            IsModified = FH2Launcher.Configs.Update.NeedsSaving;

            if (BetaTest.IsBeta)
            {
                BetaLogin = FH2Launcher.Configs.Update.BetaLogin;
                BetaPassword = FH2Launcher.Configs.Update.BetaPassword;
                // Reset after the credential writes, because those writes can fire the change
                // handlers attached in CreateControls and would otherwise flag the account.
                BetaAccountNeedsVerification = false;
            }

            CheckForUpdatesOnStartup = FH2Launcher.Configs.Update.CheckForUpdatesOnStartup;

            if (BetaTest.IsBeta)
            {
                UseFhUpdaterNew = Program.Settings.UseFhUpdaterNew;
            }

            // Zero means unlimited; any other value checks the limit box and shows the stored
            // value.
            var maxUploadSpeed = FH2Launcher.Configs.Update.MaxUploadSpeed;
            if (maxUploadSpeed == 0)
            {
                LimitUploadSpeed = false;
            }
            else
            {
                this["LimitUploadSpeed"] = true;
                this["MaxUploadSpeed"] = maxUploadSpeed;
            }
            // Called explicitly because LimitUploadSpeed_OnChange only runs when the check box
            // value actually changes.
            UpdateMaxUploadSpeed();
        }

        public override void PushData()
        {
            if (BetaTest.IsBeta)
                FH2Launcher.Configs.Update.SetBetaAccount(BetaLogin, BetaPassword);

            FH2Launcher.Configs.Update.CheckForUpdatesOnStartup = CheckForUpdatesOnStartup;

            if (BetaTest.IsBeta)
                FH2Launcher.Configs.Update.UseFhUpdaterNew = UseFhUpdaterNew;

            // An unchecked box stores 0, which InitData reads back as no limit.
            if (LimitUploadSpeed)
                FH2Launcher.Configs.Update.MaxUploadSpeed = MaxUploadSpeed;
            else
                FH2Launcher.Configs.Update.MaxUploadSpeed = 0;
        }

        /// <summary>
        /// Checks run in order (login, password, upload speed) and stop at the first failure,
        /// reporting it against that field. The speed minimum applies only while limiting is on.
        /// </summary>
        public override bool VerifyData()
        {
            if (BetaTest.IsBeta)
            {
                if (StrUtils.IsEmpty(BetaLogin))
                {
                    OnControlError("BetaLogin", "Please enter the beta account's login.");
                    return false;
                }

                if (StrUtils.IsEmpty(BetaPassword))
                {
                    OnControlError("BetaPassword", "Please enter the beta account's password.");
                    return false;
                }
            }

            if (LimitUploadSpeed)
            {
                if (MaxUploadSpeed < MinUploadSpeed)
                {
                    String message = $"Please select a maximum upload speed equal to or greater than {MinUploadSpeed} KB/sec.\n\nA maximum upload speed below the {MinUploadSpeed} KB/sec limit will prevent you from downloading content.";
                    OnControlError("MaxUploadSpeed", message);
                    return false;
                }
            }

            return true;
        }

        private void BetaAccountCredentials_OnChange(object sender, EventArgs e)
        {
            BetaAccountNeedsVerification = true;
        }

        /// <summary>
        /// Skips the check when no credential has been edited since load or since the last success.
        /// Otherwise it writes the credentials to the config before verifying, and on failure
        /// reports against the login field with no message.
        /// </summary>
        public bool VerifyBetaAccount()
        {
            if (!BetaAccountNeedsVerification)
                return true;

            FH2Launcher.Configs.Update.SetBetaAccount(BetaLogin, BetaPassword);
            if (!FH2Launcher.Configs.Update.VerifyBetaAccount(Owner))
            {
                OnControlError("BetaLogin");
                return false;
            }

            BetaAccountNeedsVerification = false;
            return true;
        }

        /// <summary>
        /// Returns true when nothing needs saving, or when the user picks the first button, Save,
        /// and the save succeeds. Any other answer or a failed save returns false, so the caller
        /// abandons its action.
        /// </summary>
        private bool CheckNeedsSaving()
        {
            if (Owner.NeedsSaving())
            {
                CustomMessageBox message = new CustomMessageBox(Owner)
                {
                    Text = "Do you want to save changes?",
                    IconType = CustomMessageBoxIcons.QUESTION
                };
                message.AddButton("Save", false, false);
                message.AddButton("Cancel", false, false);

                int answer = message.Show();
                if (answer == CustomMessageBox.ButtonIndex.Btn0)
                {
                    if (!Owner.Save())
                        return false;
                }
                else
                    return false;
            }
            return true;
        }

        private void LimitUploadSpeed_OnChange(object sender, EventArgs e)
        {
            UpdateMaxUploadSpeed();
        }

        /// <summary>
        /// Only changes the enabled state; the current value is kept.
        /// </summary>
        private void UpdateMaxUploadSpeed()
        {
            if (LimitUploadSpeed)
                GetFieldByName("MaxUploadSpeed").Enable();
            else
                GetFieldByName("MaxUploadSpeed").Disable();
        }

        private void ButtonCheckForUpdates_Click(object sender, EventArgs e)
        {
            if (!CheckNeedsSaving())
                return;
            // When the updater reports that an update has started, the options form's DialogResult
            // is set to Abort.
            if (FH2Launcher.Configs.Update.VerifyLocalCopy(Owner, true) == UpdaterReturnValues.UpdateInitiated)
                Owner.DialogResult = DialogResult.Abort;
        }

        private void ButtonRepair_Click(object sender, EventArgs e)
        {
            if (!CheckNeedsSaving())
                return;
            if (FH2Launcher.Configs.Update.Repair(Owner) == UpdaterReturnValues.UpdateInitiated)
                Owner.DialogResult = DialogResult.Abort;
        }
    }
}
