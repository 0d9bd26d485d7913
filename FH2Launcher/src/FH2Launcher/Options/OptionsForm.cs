/*
 * A modal options dialog: a list box of pages on the left, the selected page shown to its right,
 * and OK/Cancel underneath. The constructor sizes every page from one shared width and builds the
 * pages. The list box items it reads right afterwards are the pages added through RegisterPage.
 * Load runs each page's OnLoad. Shown then tells the user about pages that flagged changes while
 * loading. Save validates every page before any writing, pushes all pages into the settings,
 * writes the config files, and clears the modified flags. FormClosing offers to save unsaved
 * changes, except when the dialog is closing with OK or Abort.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Text;

using FH2Common;
using FH2Launcher.Configs;

namespace FH2Launcher.Options
{
    [System.ComponentModel.DesignerCategory("")]
    public class OptionsForm : DialogBase
    {
        private ListBox ListBoxPages;
        private GameplayPage GameplayPage;
        private VideoPage VideoPage;
        private AudioPage AudioPage;
        private UpdatePage UpdatePage;
        private MiscPage MiscPage;
        private AboutPage AboutPage;
        private HudPage HudPage;
        private Button ButtonOK, ButtonCancel;


        public OptionsForm(Form owner)
        {
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowOnly;

            BeforeCreatingControls();
            SuspendLayout();

            // Page width is the preferred width of the longest check-box caption plus 1, plus 80
            // for the input beside it, plus 24 for the group box borders, with a minimum of 400.
            var width = new CheckBox() { Text = "Limit upload speed to other downloaders to, KB/sec:", AutoSize = true }.PreferredSize.Width + 1
                      + 80
                      + GroupBoxContainer.LEFT_BORDER_SPACE + GroupBoxContainer.RIGHT_BORDER_SPACE;
            if (width < 400) width = 400;

            ListBoxPages = new ListBox() { TabIndex = 0, Location = new Point(7, 8), Width = 110 };
            Controls.Add(ListBoxPages);


            // Pages sit 8 px right of the list box and 5 px higher, all at the same point, and
            // only the selected one is visible.
            var p = new Point(ListBoxPages.Right + 8, ListBoxPages.Top - 5);
            GameplayPage = new GameplayPage(this, p, width);
            VideoPage = new VideoPage(this, p, width);
            AudioPage = new AudioPage(this, p, width);
            HudPage = new HudPage(this, p, width);
            UpdatePage = new UpdatePage(this, p, width);
            MiscPage = new MiscPage(this, p, width);
            AboutPage = new AboutPage(this, p, width);


            // The list box height is the tallest page minus 5. IntegralHeight is off so the height
            // is not rounded to whole list items.
            var height = 0;
            foreach (PageBase page in ListBoxPages.Items)
            {
                if (page.Height > height)
                    height = page.Height;
            }
            ListBoxPages.IntegralHeight = false;
            ListBoxPages.Height = height - 5;
            
            
            // The separator spans the page area plus a 7-px margin. The buttons are right-aligned
            // to the pages' right edge, 8 px below the line.
            var hline = new HorizontalLine() { Width = p.X + width + 7, Location = new Point(0, ListBoxPages.Bottom + 8) };
            Controls.Add(hline);
            var rightX = p.X + width;
            var rightY = hline.Bottom + 8;


            // A very large TabIndex puts OK and Cancel after every page control in the tab order.
            ButtonOK = new Button() { Text = "OK", AutoSize = true, TabIndex = 1000000 };
            Controls.Add(ButtonOK);
            this.AcceptButton = ButtonOK;
            ButtonOK.Click += ButtonOK_Click;
            AdjustButtonSize(ButtonOK, 90, 25);

            ButtonCancel = new Button() {
                Text = "Cancel",
                DialogResult = DialogResult.Cancel,
                AutoSize = true,
                TabIndex = ButtonOK.TabIndex + 1
            };
            Controls.Add(ButtonCancel);
            this.CancelButton = ButtonCancel;
            AdjustButtonSize(ButtonCancel, 90, 25);

            RightAlignButtons(new[] { ButtonOK, ButtonCancel }, rightX, rightY);

            // The client height ends 8 px below the buttons. AutoSize with GrowOnly can still
            // enlarge the form but never shrinks it below this size.
            ClientSize = new Size(hline.Width, ButtonOK.Bottom + 8);

            Text = Application.ProductName + " Options";


            AfterCreatingControls(owner, true);


            FormClosing += OptionsForm_FormClosing;
            Load += OptionsForm_Load;
        }
        

        /// <summary>
        /// Each page is both a child control, so it can be shown, and a list item, whose ToString
        /// supplies the list text.
        /// </summary>
        public void RegisterPage(PageBase page)
        {
            Controls.Add(page);
            ListBoxPages.Items.Add(page);
        }


        #region Form Event Handlers

        private void OptionsForm_Load(object sender, EventArgs e)
        {
            this.GameplayPage.OnLoad();
            this.VideoPage.OnLoad();
            this.AudioPage.OnLoad();
            this.HudPage.OnLoad();
            this.UpdatePage.OnLoad();
            this.MiscPage.OnLoad();
            this.AboutPage.OnLoad();


            // The first page is shown before SelectedIndexChanged is hooked, so the initial
            // selection is handled exactly once. Shown is hooked only after the pages have loaded.
            ListBoxPages.SelectedItem = this.GameplayPage;
            ListBoxPages_UpdateCurrentPage();
            ListBoxPages.SelectedIndexChanged += ListBoxPages_SelectedIndexChanged;

            this.Shown += OptionsForm_Shown;
        }

        /// <summary>
        /// Reports pages that marked themselves modified while loading, such as values clamped or
        /// cut by their fields. Pages with their own message get a warning each, and the dialog
        /// switches to the first of them. Otherwise, outside the first run, one information message
        /// names every modified page.
        /// </summary>
        private void OptionsForm_Shown(object sender, EventArgs e)
        {
            var modifiedPages = new List<PageBase>();
            var modifiedPagesWithMsg = new List<PageBase>();
            foreach (PageBase page in ListBoxPages.Items)
            {
                if (page.IsModified)
                {
                    modifiedPages.Add(page);
                    if (!StrUtils.IsEmpty(page.ModifiedMessage))
                        modifiedPagesWithMsg.Add(page);
                }
            }

            if (modifiedPagesWithMsg.Count > 0)
            {
                var firstModifiedPage = modifiedPagesWithMsg[0];
                if (ListBoxPages.SelectedItem != firstModifiedPage)
                    ListBoxPages.SelectedItem = firstModifiedPage;

                foreach (var page in modifiedPagesWithMsg)
                    Program.Report(this, page.ModifiedMessage, CustomMessageBoxIcons.WARNING);
            }
            else
            {
                var count = modifiedPages.Count;

                if (count > 0 && Program.Settings.FirstRun == false)
                {
                    var firstModifiedPage = modifiedPages[0];
                    if (ListBoxPages.SelectedItem != firstModifiedPage)
                        ListBoxPages.SelectedItem = firstModifiedPage;

                    string msg;
                    if (count == 1)
                    {
                        msg = $"The launcher noticed some issues on the \"{modifiedPages[0].ToString()}\" page.\n\n" +
                              "Please check options on that page.";
                    }
                    else
                    {
                        var pageNames = new StringBuilder();
                        // Builds a list like "A", "B" and "C" for three pages, or "A" and "B" for
                        // two: " and " goes before the last name, and ", " goes before every other
                        // name except the first.
                        for (int i = 0, iLast = count - 1; i <= iLast; i++)
                        {
                            if (i == iLast)
                                pageNames.Append(" and ");
                            else if (i > 0)
                                pageNames.Append(", ");

                            pageNames.Append('\"');
                            pageNames.Append(modifiedPages[i].ToString());
                            pageNames.Append('\"');
                        }

                        msg = $"The launcher noticed some issues on pages {pageNames.ToString()}.\n\n" +
                              "Please check options on these pages.";
                    }
                    Program.Report(this, msg, CustomMessageBoxIcons.INFORMATION);
                }
            }
        }

        #endregion

        #region Support Functions

        /// <summary>
        /// Switches to the page and focuses the control so the user sees the offending field; the
        /// error box appears only when a message is given.
        /// </summary>
        public void OnControlError(PageBase page, Control control, string message = null)
        {
            ListBoxPages.SelectedItem = page;
            control.Select();
            if (message != null)
                Program.Report(this, message, CustomMessageBoxIcons.ERROR);
        }

        public bool NeedsSaving()
        {
            foreach (PageBase page in ListBoxPages.Items)
            {
                if (page.IsModified)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Nothing is written unless every page's VerifyData passes and the account checks succeed.
        /// IO and access exceptions are caught, reported, and make the method return false; any
        /// other exception propagates. Only after a successful write are the configs notified and
        /// the modified flags cleared, so closing afterwards does not prompt again.
        /// </summary>
        public bool Save()
        {
            foreach (PageBase page in ListBoxPages.Items)
            {
                if (!page.VerifyData())
                    return false;
            }

            if (!GameplayPage.VerifyPlayerAccount())
                return false;

            if (BetaTest.IsBeta && !UpdatePage.VerifyBetaAccount())
                return false;

            string err = null;
            try
            {
                foreach (PageBase page in ListBoxPages.Items)
                    page.PushData();

                // Gameplay, Video and Hud write into these shared config objects, so the objects
                // are saved only after all three have run.
                var gameConfig = ConfigHelper.GameplaySettingsCon;
                var hudConfig = ConfigHelper.HudSettingsCon;

                Gameplay.Save(gameConfig);
                Video.Save(gameConfig);
                Hud.Save(gameConfig, hudConfig);
                hudConfig.Save();
                gameConfig.Save();

                Audio.Save();

                Program.Settings.FirstRun = false;
                Program.Settings.Save();
            }
            catch (System.IO.IOException ex) { err = ex.Message; }
            catch (System.UnauthorizedAccessException ex) { err = ex.Message; }

            if (err != null)
            {
                Program.ReportError(this, "saving options", err);
                return false;
            }

            Gameplay.OnSettingsSaved();
            Video.OnSettingsSaved();
            FH2Launcher.Configs.Update.OnSettingsSaved();

            foreach (PageBase page in ListBoxPages.Items)
                page.IsModified = false;

            // Offers a restart with admin rights when a gameplay change needs one; Btn1 is
            // "Continue". The method returns true whether or not the user restarts.
            if (Gameplay.NeedsRestart)
            {
                var msgbox = new CustomMessageBox(this) { Text = "To apply the settings FH2 Launcher needs to be restarted with Admin rights", IconType = CustomMessageBoxIcons.WARNING };
                msgbox.AddButton("Cancel", false, false);
                msgbox.AddButton("Continue", true, false);
                if (msgbox.Show() == CustomMessageBox.ButtonIndex.Btn1)
                {
                    Program.RestartWithAdminRights(Gameplay.NeedsRestartCmdArgs);
                    return true;
                }
            }

            return true;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Btn0 is "Save": if saving fails, the form stays open. Btn1, "Don't Save", closes without
        /// saving. "Cancel" or any other result keeps the form open. The settings reload and
        /// password reset below run on every close that is not OK or Abort, including after a
        /// successful save chosen here.
        /// </summary>
        private void OptionsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Check if we need to save changes
            // (unless user pressed OK AND save was successful)
            if (this.DialogResult != DialogResult.OK && this.DialogResult != DialogResult.Abort)
            {
                if (NeedsSaving())
                {
                    var dialog = new CustomMessageBox(this) { Text = "Do you want to save changes?", IconType = CustomMessageBoxIcons.QUESTION };
                    dialog.AddButton("Save", false, false);
                    dialog.AddButton("Don't Save", false, false);
                    dialog.AddButton("Cancel", false, false);
                    var index = dialog.Show();
                    switch (index)
                    {
                        case CustomMessageBox.ButtonIndex.Btn0:
                            if (!Save())
                            {
                                e.Cancel = true;
                                return;
                            }
                            break;
                        case CustomMessageBox.ButtonIndex.Btn1: break;
                        default:
                            e.Cancel = true;
                            return;
                    }
                }

                Program.Settings.Reload();
                PlayerAccount.ResetTemporaryPasswords();
            }
        }


        private void ListBoxPages_UpdateCurrentPage()
        {
            // Hides every other visible page before showing the selected one, so exactly one page
            // is visible at a time.
            var selectedPage = ListBoxPages.SelectedItem as Control;
            foreach (Control page in ListBoxPages.Items)
            {
                if (page != selectedPage && page.Visible)
                    page.Visible = false;
            }
            if (selectedPage.Visible == false)
                selectedPage.Visible = true;
        }

        private void ListBoxPages_SelectedIndexChanged(object sender, EventArgs e)
        {
            ListBoxPages_UpdateCurrentPage();
        }


        private void ButtonOK_Click(object sender, EventArgs e)
        {
            if (Save())
            {
                this.DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// While the HUD page is waiting for a hotkey, raw key-down (0x100) and system key-down
        /// (0x104) messages go to it as the hotkey. Navigation keys are then reported as handled,
        /// so Tab, arrows, Enter and Escape don't move focus or trigger OK/Cancel. All other keys
        /// continue to the base handling.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (HudPage.isAwaitingInput())
            {
                switch(msg.Msg)
                {
                    case 0x100:// Windows.Forms.Win32.User32.WindowMessages.KEYDOWN:
                    case 0x104:// Windows.Forms.Win32.User32.WindowMessages.SYSKEYDOWN:
                        HudPage.setHotkey(msg.WParam, msg.LParam);
                        break;
                }

                switch (keyData)
                {
                    case Keys.Tab:
                    case Keys.Enter:
                    case Keys.Escape:
                    case Keys.Space:
                    case Keys.PageUp:
                    case Keys.PageDown:
                    case Keys.End:
                    case Keys.Home:
                    case Keys.Left:
                    case Keys.Up:
                    case Keys.Right:
                    case Keys.Down:
                        return true;
                }
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }


        #endregion
    }
}
