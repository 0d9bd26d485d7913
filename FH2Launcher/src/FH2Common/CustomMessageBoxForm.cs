/*
 * Builds and runs a message box dialog: the constructor turns a CustomMessageBox description into
 * a row of buttons, an optional system icon and up to two text labels, then sizes the window to
 * fit them. Placement and sizing go through the DialogBase helpers, and the layout is bracketed by
 * BeforeCreatingControls and AfterCreatingControls. When the dialog closes, SelectedButtonIndex
 * holds the index of the clicked button. If the dialog is closed any other way, it holds the index
 * of the last button. Ctrl+C on the form or on any of its direct child controls copies the texts
 * and button captions to the clipboard.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FH2Common
{
    [System.ComponentModel.DesignerCategory("")] // Prevent code formatters from messing up the auto-generated code.
    public class CustomMessageBoxForm : DialogBase
    {
        /// <summary>
        /// Index into Buttons, in the same order as info.Buttons. OnFormClosing overwrites it with
        /// the last index unless a button click set DialogResult to OK.
        /// </summary>
        public int SelectedButtonIndex = 0;
        List<Button> Buttons;
        Label LabelBold, LabelNorm;
        
        public CustomMessageBoxForm( CustomMessageBox info )
        {
            BeforeCreatingControls();

            Buttons = new List<Button>();

            // Create buttons.
            int buttonRowWidth = BUTTON_SPACE * (info.Buttons.Count - 1) + 9 + 9;
            // The row width starts as the gaps between buttons plus a 9-pixel margin on each side.
            // For example, two buttons that each stay at 90 px give 8 + 18 + 180 = 206.
            foreach(CustomMessageBoxButtonInfo cmb in info.Buttons)
            {
                Button button = new Button() { Text = cmb.Text, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowOnly };

                if(cmb.ShowAdminShield)
                    ShowAdminShieldIcon(button);

                // The size only ever grows, to at least 90x25 or the caption's preferred size. The
                // final width is then added to the row width.
                AdjustButtonSize(button, 90, 25);
                buttonRowWidth += button.Width;

                button.Click += Button_OnClick;
                Controls.Add(button);
                Buttons.Add(button);

                // The match is by reference. DefaultButton is expected to be one of the entries in
                // info.Buttons, because OnFormLoad calls Select on AcceptButton without a null
                // check.
                if(cmb == info.DefaultButton)
                    AcceptButton = button;
            }
            // info.Buttons must not be empty: Last() here and Buttons[0] further down both need at
            // least one button.
            CancelButton = Buttons.Last();  // [Escape] = Last button; [Enter] = DefaultButton.

            // Create content panel.
            var contentPanel = new PalePane() { Location = new Point(0, 0) };
            Controls.Add(contentPanel);

            const int initialLeft = 12, initialTop = 12;
            int contentLeft = initialLeft, contentTop = initialTop;
            // contentBorder is the bottom edge the text is centred against. With no icon it is 12
            // + 32 = 44, and with an icon it becomes the icon's bottom edge.
            int contentBorder = initialTop + 32;

            if(info.IconType != CustomMessageBoxIcons.NONE)
            {
                var pb = new PictureBox() { SizeMode = PictureBoxSizeMode.AutoSize, Location = new Point(initialLeft, initialTop), TabStop = false };
                switch(info.IconType)
                {
                    case CustomMessageBoxIcons.ERROR: pb.Image = SystemIcons.Error.ToBitmap(); break;
                    case CustomMessageBoxIcons.WARNING: pb.Image = SystemIcons.Warning.ToBitmap(); break;
                    case CustomMessageBoxIcons.INFORMATION: pb.Image = SystemIcons.Information.ToBitmap(); break;
                    case CustomMessageBoxIcons.QUESTION: pb.Image = SystemIcons.Question.ToBitmap(); break;
                }
                contentPanel.Controls.Add(pb);
                // Text starts 8 px to the right of the icon. With no icon it stays at the 12-pixel
                // margin.
                contentLeft = pb.Right + 8;
                contentBorder = pb.Bottom;
            }

            // Labels wrap at no less than 500 px, and only a wider button row widens them. For
            // example, a 206 px row with no icon gives max(500, 206 - 12 - 12) = 500.
            int textWidth = Math.Max(500, buttonRowWidth - contentLeft - initialLeft);

            int finalTextBottom = 0;

            LabelBold = null;
            if(!string.IsNullOrEmpty(info.BoldText))
            {
                LabelBold = new Label() {
                    AutoSize = true,
                    Text = EscapeControlText(info.BoldText),
                    AutoEllipsis = true,
                    TabStop = false,
                    Font = new Font(Control.DefaultFont, FontStyle.Bold)
                };

                // The bold label may use up to 400 px of height on its own. When normal text
                // follows, it is capped at 200 px so space is left below it.
                if(string.IsNullOrEmpty(info.Text))
                    LabelBold.MaximumSize = new Size(textWidth, 400);
                else
                    LabelBold.MaximumSize = new Size(textWidth, 200);
                
                LabelBold.Location = new Point(contentLeft, contentTop);
                contentPanel.Controls.Add(LabelBold);

                finalTextBottom = LabelBold.Bottom;
                contentTop = finalTextBottom + 10;
            }

            LabelNorm = null;
            if(!string.IsNullOrEmpty(info.Text))
            {
                // The height cap keeps both labels within about 400 px of the top margin. For
                // example, a 30 px bold label moves contentTop to 12 + 30 + 10 = 52, so this label
                // is capped at 400 - 52 + 12 = 360.
                LabelNorm = new Label() {
                    AutoSize = true,
                    Text = EscapeControlText(info.Text),
                    MaximumSize = new Size(textWidth, 400 - contentTop + initialTop),
                    AutoEllipsis = true,
                    TabStop = false
                };

                LabelNorm.Location = new Point(contentLeft, contentTop);
                contentPanel.Controls.Add(LabelNorm);

                finalTextBottom = LabelNorm.Bottom;
            }
            
            int contentPanelRight = 0, contentPanelBottom = 0;
            // The extents are measured before centring. The raise to contentBorder below covers
            // the labels' shifted bottoms.
            foreach(Control c in contentPanel.Controls)
            {
                contentPanelRight = Math.Max(contentPanelRight, c.Right);
                contentPanelBottom = Math.Max(contentPanelBottom, c.Bottom);
            }

            // Content vertical centering.
            if(finalTextBottom > 0 && finalTextBottom < contentBorder)
            {
                // For example, a 32 px icon at top 12 gives a border of 44. A text bottom of 30
                // then gives an offset of (44 - 30) / 2 = 7.
                int centerOffset = (contentBorder - finalTextBottom) / 2;

                if(centerOffset > 0)
                {
                    if(LabelBold != null)
                        LabelBold.Location = new Point(LabelBold.Location.X, LabelBold.Location.Y + centerOffset);

                    if(LabelNorm != null)
                        LabelNorm.Location = new Point(LabelNorm.Location.X, LabelNorm.Location.Y + centerOffset);
                }

                // The panel must be at least as tall as the icon or the default border, even when
                // the text is short.
                if(contentPanelBottom < contentBorder)
                    contentPanelBottom = contentBorder;
            }

            // These add the right and bottom margins, matching the 12-pixel left and top offsets.
            contentPanelRight += initialLeft;
            contentPanelBottom += initialTop;

            /*
             * Adjust dialog box to whichever is wider: the button row or the content panel.
             */
            if(contentPanelRight > buttonRowWidth)
                buttonRowWidth = contentPanelRight;
            else
                contentPanelRight = buttonRowWidth;

            contentPanel.Size = new Size(contentPanelRight, contentPanelBottom);
            // The buttons end 9 px from the right edge and start 12 px below the content panel.
            // RightAlignButtons keeps them in list order from left to right.
            RightAlignButtons(Buttons, buttonRowWidth - 9, contentPanel.Bottom + initialTop);

            // The client area is 9 px taller than the bottom of the button row. All buttons share
            // one top edge, so Buttons[0] stands for the whole row.
            ClientSize = new Size(buttonRowWidth, Buttons[0].Bottom + 9);
            Text = Application.ProductName;
            
            // This call must come after all sizing, because it fixes MaximumSize to the current
            // size and resumes the layout suspended in BeforeCreatingControls.
            AfterCreatingControls(info.Owner, false);

            FormClosing += OnFormClosing;
            this.Load += OnFormLoad;
            this.KeyDown += OnKeyDown;
            
            // Only direct children get the handler: the buttons and the content panel. Ctrl+C
            // therefore works whichever button has the focus.
            foreach(Control ctl in Controls)
                ctl.KeyDown += OnKeyDown;
        }
        
        /// <summary>
        /// Runs on Load, so the default button gets the initial focus.
        /// </summary>
        private void OnFormLoad(object sender, EventArgs e)
        {
            (AcceptButton as Button).Select();  // Otherwise windows will pick the first control in the tab order.
        }

        private void Button_OnClick(object sender, EventArgs e)
        {
            Button button = sender as Button;
            // Setting DialogResult closes the form when it is shown with ShowDialog. OnFormClosing
            // then sees OK and keeps this index.
            SelectedButtonIndex = Buttons.IndexOf(button);
            DialogResult = DialogResult.OK;
        }
        
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing without pressing a button counts as choosing the last button.
            if(DialogResult != DialogResult.OK)
                SelectedButtonIndex = Buttons.Count - 1;
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Control && e.KeyCode == Keys.C)
            {
                e.SuppressKeyPress = true;    // Prevent beeping.

                // The text is built as a dashed line before each label text, then a dashed line,
                // the captions joined by two spaces, and a final dashed line. A missing label is
                // skipped along with its separator.
                Label[] labels = new Label[] { LabelBold, LabelNorm };
                string separator = "---------------------------" + Environment.NewLine;
                var sb = new StringBuilder();
                foreach(Label lb in labels)
                {
                    if(lb != null)
                    {
                        sb.Append(separator);
                        sb.Append(lb.Text);
                        sb.Append(Environment.NewLine);
                    }
                }

                sb.Append(separator);

                for(int i = 0; i < Buttons.Count; i++)
                {
                    if(i > 0)
                        sb.Append(' ', 2);
                    sb.Append(Buttons[i].Text);
                }

                sb.Append(Environment.NewLine);
                sb.Append(separator);

                Clipboard.SetText(sb.ToString());
            }
        }
    }
}
