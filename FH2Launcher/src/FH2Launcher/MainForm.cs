/*
 * Builds the launcher's borderless main window entirely in code, with a randomly chosen background
 * picture, a right-aligned column of menu buttons, a row of social link buttons and optional beta
 * quick settings. Menu clicks hand off to Program.Play, to the options dialog fed from the game
 * config files, or to a server list panel that is toggled on and off. Because the window has no
 * title bar, its own mouse handlers let the user drag it by the background. When the form closes,
 * pending beta quick-setting changes are saved.
 */
using FH2Common;
using FH2Launcher.Configs;
using FH2Launcher.Options;
using FH2Launcher.Properties;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace FH2Launcher
{
    [System.ComponentModel.DesignerCategory("")]
    public class MainForm : Form
    {
        MainFormButton ButtonPlay;
        MainFormButton ButtonServers;
        MainFormButton ButtonOptions;
        MainFormButton ButtonScreenshots;
        MainFormButton ButtonExit;

        ToolTip ToolTipControl;

        SocialButton SocialHome;
        SocialButton SocialFacebook;
        SocialButton SocialTwitter;
        SocialButton SocialYoutube;
        SocialButton SocialDiscord;

        /// <summary>
        /// MouseIsDown and FirstDragPoint are shared by the three mouse handlers: they are set on
        /// press, read on move and cleared on release.
        /// </summary>
        bool MouseIsDown;
        Point FirstDragPoint;

        /// <summary>
        /// This is non-null exactly while the server list panel is shown, and ButtonServers_Click
        /// uses it as the toggle state.
        /// </summary>
        UcServerView ucServerView;
        BetaQuickSettings betaQuickSettings;

        public MainForm()
        {
            // Avoid automatically scaling controls. It may conflict with owner-drawn
            // controls like MainFormButton, if the font size is not 100%
            // (controls like Button avoid scaling themselves).
            AutoScaleMode = AutoScaleMode.None;

            // Double buffering reduces flicker when the large background image and the transparent
            // buttons repaint.
            DoubleBuffered = true;

            // Layout is suspended while controls are added and resumed at the end with false, so
            // no immediate layout pass is forced.
            this.SuspendLayout();

            #region Set background image

            Bitmap background = Resources.Background;

            //Choose background picture
            Random rnd = new Random();
            // Next(0, 8) returns a value from 0 to 7. A 7 matches no branch below and keeps the
            // default Background, so that image is chosen for two of the eight values.
            int number = rnd.Next(0, 8);

            if (number == 0)
            {
                background = Resources.Background;
            }
            if (number == 1)
            {
                background = Resources.launcher_stug;
            }
            if (number == 2)
            {
                background = Resources.launcher_jeep;
            }
            if (number == 3)
            {
                background = Resources.launcher_matilda;
            }
            if (number == 4)
            {
                background = Resources.launcher_sherman;
            }
            if (number == 5)
            {
                background = Resources.launcher_stugwinter;
            }
            if (number == 6)
            {
                background = Resources.launcher_stonne;
            }

            //Add the beta stamp
            if (FH2Common.BetaTest.IsBeta)
            {
                // The stamp is drawn onto the chosen bitmap at its top-left corner before the
                // bitmap becomes the form background.
                using (Graphics g = Graphics.FromImage(background))
                {
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.DrawImage(Resources.BetaStamp, 0, 0);
                    g.Save();
                }
            }
            BackgroundImage = background;
            ClientSize = background.Size;

            #endregion

            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;

            Text = Application.ProductName;
            Icon = Resources.fh2;

            #region Add menu buttons

            // This is the right edge the menu images line up on, 30 pixels in from the window's
            // right side.
            int ButtonsRightX = ClientSize.Width - 35 + 5;
            int ButtonNextY = 135;

            ButtonPlay = AddMenuButton(Resources.ButtonPlay, Resources.ButtonPlay_Hover, ButtonsRightX, ref ButtonNextY);
            ButtonPlay.ClickityClick += ButtonPlay_Click;

            // Extra gaps between buttons are added to the running Y, which AddMenuButton has
            // already moved past the previous button.
            ButtonNextY += 10;

            ButtonServers = AddMenuButton(Resources.servers, Resources.servers_hover, ButtonsRightX, ref ButtonNextY);
            ButtonServers.ClickityClick += ButtonServers_Click;

            ButtonNextY += 4;

            ButtonOptions = AddMenuButton(Resources.ButtonOptions, Resources.ButtonOptions_Hover, ButtonsRightX, ref ButtonNextY);
            ButtonOptions.ClickityClick += ButtonOptions_Click;

            ButtonNextY += 4;

            ButtonExit = AddMenuButton(Resources.ButtonExit, Resources.ButtonExit_Hover, ButtonsRightX, ref ButtonNextY);
            ButtonExit.ClickityClick += ButtonExit_Click;

            #endregion

            ToolTipControl = new ToolTip();

            #region Add social buttons

            int SocialLeftX = 12;
            int SocialTopY = 12;

            // Each call moves SocialLeftX to the right edge of the button just added, so the icons
            // sit side by side starting from the top-left corner.
            SocialHome = AddSocialButton(Resources.Social_Home, Resources.Social_Home_Hover, ref SocialLeftX, SocialTopY, "https://home.example/", "Forgotten Hope site");
            SocialFacebook = AddSocialButton(Resources.Social_Facebook, Resources.Social_Facebook_Hover, ref SocialLeftX, SocialTopY, "https://www.facebook.com/ExamplePage/", "Forgotten Hope on Facebook");
            SocialYoutube = AddSocialButton(Resources.Social_Youtube, Resources.Social_Youtube_Hover, ref SocialLeftX, SocialTopY, "https://www.youtube.com/user/ExampleChannel", "Forgotten Hope on Youtube");
            SocialDiscord = AddSocialButton(Resources.social_discord, Resources.social_discord_hover, ref SocialLeftX, SocialTopY, "https://discordapp.com/invite/EXAMPLE", "Join Forgotten Hope on Discord");

            #endregion

            //Beta Quick Settings
            if (BetaTest.IsBeta && Program.Settings.BetaQsEnable)
            {
                betaQuickSettings = new BetaQuickSettings();
                Controls.Add(betaQuickSettings);
                betaQuickSettings.Location = new Point(220, 15);
            }

            this.ResumeLayout(false);

            MouseDown += MainForm_MouseDown;
            MouseMove += MainForm_MouseMove;
            MouseUp += MainForm_MouseUp;
            // Quick settings changed on this window are kept when it closes.
            FormClosed += (s, e) => { if (BetaQuickSettings.NeedsSaving) Program.Settings.Save(); };
        }

        /// <summary>
        /// Pads the hover image by 10 pixels left and right and by 2 above and below, and places it
        /// so that the image's right edge falls on rightX and its top on topY. Example: a 100x30
        /// image at topY 135 gives a 120x34 button at y 133, and topY then becomes that button's
        /// bottom, 167.
        /// </summary>
        MainFormButton AddMenuButton(Image normalImage, Image hoverImage, int rightX, ref int topY)
        {
            int width = hoverImage.Size.Width + 10 + 10;
            int height = hoverImage.Size.Height + 2 + 2;
            MainFormButton ret = new MainFormButton(normalImage, hoverImage, rightX - width + 10, topY - 2, width, height, 10, 2);
            Controls.Add(ret);

            topY = ret.Bottom;

            return ret;
        }

        SocialButton AddSocialButton(Image normalImage, Image hoverImage, ref int leftX, int topY, string url, string toolTip)
        {
            // One extra pixel in each direction leaves room for the pressed-state image, which
            // MainFormButton draws shifted by those offsets.
            int width = hoverImage.Size.Width + MainFormButton.BUTTON_PRESSED_HORZ_OFFSET;
            int height = hoverImage.Size.Height + MainFormButton.BUTTON_PRESSED_VERT_OFFSET;
            SocialButton ret = new SocialButton(normalImage, hoverImage, leftX, topY, width, height, 0, 0, url);
            Controls.Add(ret);

            ToolTipControl.SetToolTip(ret, toolTip);

            leftX = ret.Right;

            return ret;
        }

        private void ButtonPlay_Click(object sender, EventArgs e)
        {
            // The launcher closes only when Program.Play reports true.
            if (Program.Play(this, null))
                Close();
        }

        private void ButtonOptions_Click(object sender, EventArgs e)
        {
            // Saved first, as a cancelled dialog reloads the settings.
            if (BetaQuickSettings.NeedsSaving)
                Program.Settings.Save();

            ConFile MenuConfig = ConfigHelper.GameplaySettingsCon;
            ConFile HudConfig = ConfigHelper.HudSettingsCon;

            // Each options module loads its data before the dialog is created, and Gameplay, Video
            // and Hud all read from the same gameplay config file.
            Gameplay.ReadData(MenuConfig);
            Video.ReadData(MenuConfig);
            Audio.ReadData();
            Hud.ReadData(MenuConfig, HudConfig);

            using (OptionsForm optionsForm = new OptionsForm(this))
            {
                // An Abort result from the dialog closes the launcher as well.
                if (optionsForm.ShowDialog() == DialogResult.Abort)
                    Close();
            }
        }

        private void ButtonScreenshots_Click(object sender, EventArgs e)
        {
            String screenshotsDir = Environment.ExpandEnvironmentVariables("%localappdata%\\Forgotten Hope 2\\Screenshots");
            if (Directory.Exists(screenshotsDir))
                System.Diagnostics.Process.Start("explorer.exe", screenshotsDir.EscapeCommandLineArg());
            else
                Console.WriteLine("The directory does not exist: " + screenshotsDir);
        }

        private void ButtonServers_Click(object sender, EventArgs e)
        {
            // The button works as a toggle: a panel that is shown gets removed and disposed, and
            // otherwise a new one is created at a fixed position.
            if (ucServerView != null)
            {
                Controls.Remove(ucServerView);
                ucServerView.Dispose();
                ucServerView = null;
            }
            else
            {
                ucServerView = new UcServerView();
                Controls.Add(ucServerView);
                ucServerView.Location = new Point(60, 130);
            }
        }

        private void ButtonExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void MainForm_MouseDown(object sender, MouseEventArgs e)
        {
            // The press point is in client coordinates, and the form receives it only when the
            // press lands on the form itself, not on a child control.
            FirstDragPoint = e.Location;
            MouseIsDown = true;
        }

        private void MainForm_MouseUp(object sender, MouseEventArgs e)
        {
            MouseIsDown = false;
        }

        private void MainForm_MouseMove(object sender, MouseEventArgs e)
        {
            if (MouseIsDown)
            {
                // The form moves by the cursor's offset from the press point, which brings the
                // cursor back to that same client point, so the window follows the drag. Example:
                // a press at (50,40) followed by a move reported at (60,45) shifts the window 10
                // pixels right and 5 down.
                int diffX = FirstDragPoint.X - e.Location.X;
                int diffY = FirstDragPoint.Y - e.Location.Y;
                int newX = Location.X - diffX;
                int newY = Location.Y - diffY;

                Location = new Point(newX, newY);
            }
        }
    }
}
