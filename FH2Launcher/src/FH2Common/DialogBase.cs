/*
 * Base form for dialogs that build their controls in code. A subclass calls
 * BeforeCreatingControls, adds its controls, then calls AfterCreatingControls, which makes the
 * window a fixed-size dialog and sets icon, taskbar and start position from the owner.
 * CreateParams reads DisableCloseButton when the window handle is created. Static helpers give
 * buttons a minimum size, align them in a row, add a UAC shield, and escape text for control
 * captions.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FH2Common
{
    // A few base functions to let us delay creation of the controls.
    [System.ComponentModel.DesignerCategory("")] // Prevent code formatters from messing up the auto-generated code.
    public class DialogBase : Form
    {
        /// <summary>
        /// Used as the window icon only for dialogs with no owner.
        /// </summary>
        public static Icon AppIcon = null;

        /// <summary>
        /// Window class style bit that removes the close item, added in CreateParams.
        /// </summary>
        private const int CP_NOCLOSE_BUTTON = 0x200;
        protected bool DisableCloseButton = false;
        public const int BUTTON_SPACE = 8;

        protected System.ComponentModel.IContainer components = null;
        
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);
        
        /// <summary>
        /// Suspends layout until AfterCreatingControls resumes it, so each control added in between
        /// does not trigger its own layout pass.
        /// </summary>
        protected void BeforeCreatingControls()
        {
            AutoScaleMode = AutoScaleMode.Font;
            AutoScaleDimensions = new SizeF(6F, 13F);
            SuspendLayout();
        }
        
        protected void AfterCreatingControls()
        {
            AfterCreatingControls(null, false);
        }

        /// <summary>
        /// MaximumSize is taken from the current size, so the subclass must finish sizing the form
        /// before calling this. With an owner, the dialog is kept off the taskbar and centred on
        /// the parent. Without one, it shows AppIcon and is centred on the screen.
        /// </summary>
        protected void AfterCreatingControls(Form owner, bool disableCloseButton)
        {
            // Together with FixedDialog and the disabled maximize box, this stops the window from
            // growing past its computed size.
            MaximumSize = new Size(Width, Height);

            DisableCloseButton = disableCloseButton;

            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            if (owner == null)
            {
                Icon = AppIcon;
                StartPosition = FormStartPosition.CenterScreen;
            }
            else
            {
                if(DisableCloseButton)
                    ControlBox = false;

                ShowIcon = false;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterParent;
            }

            ResumeLayout(false);
            PerformLayout();
        }
        
        /// <summary>
        /// The flag is read when the window handle is created. A DisableCloseButton change after
        /// that has no effect here until the handle is recreated.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                if(DisableCloseButton)
                    cp.ClassStyle = cp.ClassStyle | CP_NOCLOSE_BUTTON;
                return cp;
            }
        }

        /// <summary>
        /// For example, "Save &amp; Exit" becomes "Save &amp;&amp; Exit", which the control
        /// displays as "Save &amp; Exit" with no underlined access key.
        /// </summary>
        public static string EscapeControlText(string text)  // If text is passed to a .Text property of a UI control.
        {
            return text.Replace("&", "&&");  // & is a Mnemonic designator.
        }

        /// <summary>
        /// The button only grows, never shrinks. For example, a 60x20 button with a preferred size
        /// of 120x23 and minimums of 90x25 becomes 120x25.
        /// </summary>
        public static void AdjustButtonSize(Button button, int minWidth, int minHeight)
        {
            Size prefSize = button.PreferredSize;
            int width = Math.Max(minWidth, prefSize.Width);
            if(button.Width < width)
                button.Width = width;

            int height = Math.Max(minHeight, prefSize.Height);
            if(button.Height < height)
                button.Height = height;
        }
        
        public static void AdjustButtonSize(Button button)
        {
            AdjustButtonSize(button, 90, 25);
        }

        public static void ShowAdminShieldIcon(Button button)
        {
            button.FlatStyle = System.Windows.Forms.FlatStyle.System;
            // Reading button.Handle creates the window handle if there is none yet, so the message
            // reaches a real control.
            SendMessage(button.Handle, 0x160C, 0, 1); // BCM_SETSHIELD == 0x160C, param1 == 0, param2 == TRUE/FALSE.
        }

        /// <summary>
        /// Buttons are placed from last to first, moving leftwards, so they keep their list order
        /// from left to right. For example, with rightX = 197 and two 90 px buttons, the last is
        /// placed at 107 and the first at 9. Every button is first raised to the height of the
        /// tallest.
        /// </summary>
        public static void RightAlignButtons(System.Collections.Generic.IEnumerable<Button> buttons, int rightX, int topY)
        {
            // Find max height.
            int finalHeight = 0;
            foreach (var button in buttons)
                finalHeight = Math.Max(finalHeight, button.Height);

            // Set buttons size and position.
            for (int i = buttons.Count() - 1; i >= 0; i--)
            {
                Button button = buttons.ElementAt(i);
                if (button.Height < finalHeight)
                    button.Height = finalHeight;

                Point pt = new Point(rightX - button.Width, topY);
                button.Location = pt;

                rightX = pt.X - BUTTON_SPACE;
            }
        }

        /// <summary>
        /// Mirrors RightAlignButtons from the left. Each button starts BUTTON_SPACE after the
        /// previous one's right edge, and all share the tallest height.
        /// </summary>
        public static void LeftAlignButtons(System.Collections.Generic.IEnumerable<Button> buttons, int leftX, int topY)
        {
            // Find max height.
            int finalHeight = 0;
            foreach (var button in buttons)
                finalHeight = Math.Max(finalHeight, button.Height);

            // Set buttons size and position.
            foreach (var button in buttons)
            {
                if (button.Height < finalHeight)
                    button.Height = finalHeight;

                button.Location = new Point(leftX, topY);
                leftX += button.Width + BUTTON_SPACE;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
