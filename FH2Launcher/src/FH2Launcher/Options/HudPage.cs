/*
 * Backs the HUD page of the options form by copying HUD settings between the Hud config and named
 * fields held by the page base. InitData turns stored values into field values, such as the two
 * ticket flags into one combo string and 0/1/2 visibility numbers into Hide/Show/Toggle text, and
 * PushData turns them back. Change handlers attached in CreateControls enable or disable dependent
 * fields when a checkbox or combo changes. A hotkey is captured in steps: the Change button sets
 * changingHotkey, isAwaitingInput reports it, and setHotkey takes a key message's WParam and
 * LParam, names the key and ends the capture.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FH2Launcher.Configs;

namespace FH2Launcher.Options
{
    /// <summary>
    /// An empty designer category keeps Visual Studio from opening this class in the forms
    /// designer; it has no effect at run time.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    class HudPage : PageBase
    {
        /// <summary>
        /// Used only for Shift in VirtualKeyToKeys; the result is cast straight to Keys.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern uint MapVirtualKey(uint uCode, uint uMapType);

        /// <summary>
        /// The page reports Gameplay's save message, not a HUD-specific one.
        /// </summary>
        public override string ModifiedMessage => Configs.Gameplay.NeedsSavingMessage;
        /// <summary>
        /// Each visibility property stores its value as combo text in the field of the same name
        /// and exposes it as 0 = Hide, 1 = Show, 2 = Toggle; text that is none of these reads back
        /// as 1.
        /// </summary>
        int Minimap { get => this.GetElementVisibility(nameof(Minimap)); set => this.SetElementVisibility(nameof(Minimap), value); }
        /// <summary>
        /// Only the exact text "Round" reads as true; writing false stores "Squared", so a round
        /// trip keeps the combo on one of these two items.
        /// </summary>
        bool RoundMinimap { get => (string)this["MinimapStyle"] == "Round"; set => this["MinimapStyle"] = value ? "Round" : "Squared"; }
        int Nametags { get => this.GetElementVisibility(nameof(Nametags)); set => this.SetElementVisibility(nameof(Nametags), value); }
        int Ammo { get => this.GetElementVisibility(nameof(Ammo)); set => this.SetElementVisibility(nameof(Ammo), value); }
        int Killfeed { get => this.GetElementVisibility(nameof(Killfeed)); set => this.SetElementVisibility(nameof(Killfeed), value); }
        int Chat { get => this.GetElementVisibility(nameof(Chat)); set => this.SetElementVisibility(nameof(Chat), value); }
        int Notifications { get => this.GetElementVisibility(nameof(Notifications)); set => this.SetElementVisibility(nameof(Notifications), value); }
        int Crosshair { get => this.GetElementVisibility(nameof(Crosshair)); set => this.SetElementVisibility(nameof(Crosshair), value); }
        int ServerMessages { get => this.GetElementVisibility(nameof(ServerMessages)); set => this.SetElementVisibility(nameof(ServerMessages), value); }
        int DeviationInd { get => this.GetElementVisibility(nameof(DeviationInd)); set => this.SetElementVisibility(nameof(DeviationInd), value); }
        /// <summary>
        /// These are unboxing casts, so the field must hold a boxed bool or int of exactly that
        /// type or the getter throws.
        /// </summary>
        bool HotkeyEnabled { get => (bool)this[nameof(HotkeyEnabled)]; set => this[nameof(HotkeyEnabled)] = value; }
        bool AutoHide { get => (bool)this[nameof(AutoHide)]; set => this[nameof(AutoHide)] = value; }
        int AutoHideTimeout { get => (int)this[nameof(AutoHideTimeout)]; set => this[nameof(AutoHideTimeout)] = value; }
        int NametagsMaxDistance { get => (int)this[nameof(NametagsMaxDistance)]; set => this[nameof(NametagsMaxDistance)] = value; }
        bool AdminMsgPosRight { get => (bool)this[nameof(AdminMsgPosRight)]; set => this[nameof(AdminMsgPosRight)] = value; }
        bool ChatOutline { get => (bool)this[nameof(ChatOutline)]; set => this[nameof(ChatOutline)] = value; }

        /// <summary>
        /// Text of the hotkey box before capture started, put back on Cancel or when Escape is
        /// pressed.
        /// </summary>
        string prevHotkeyName;
        /// <summary>
        /// True from the first Change click until setHotkey runs or the button is clicked again as
        /// Cancel.
        /// </summary>
        bool changingHotkey;
        /// <summary>
        /// Key chosen during capture, kept as a Keys value; PushData turns it into a virtual key
        /// code only when the hotkey is enabled.
        /// </summary>
        Keys SelectedHotkey;

        public HudPage(OptionsForm owner, Point location, int width) : base(owner, location, width)
        {
        }

        public override string ToString()
        {
            return "HUD";
        }

        /// <summary>
        /// Fields are added top to bottom in call order, so later positions are tweaks relative to
        /// what AddX placed; the field names given here are the keys the indexer and GetFieldByName
        /// use everywhere else.
        /// </summary>
        protected override void CreateControls()
        {
            this.AddGroupBox("General HUD Settings");
            this.AddCheckBox(nameof(HotkeyEnabled), "Toggle HUD On/Off via hotkey");
            this.AttachFieldValueChangeEvent(nameof(HotkeyEnabled), this.HotkeyEnable_OnChange);

            var nameBox = this.AddTextBox("HotkeyName", "Hotkey", 100);
            nameBox.ReadOnly = true;
            nameBox.TextAlign = HorizontalAlignment.Center;
            // The button is first put on top of the text box; PostCreateControls moves it beside
            // the box once layout is final.
            this.AddButton("ChangeHotkey", "Change", this.ButtonChooseHotkey_Click, 90).Location = new Point(nameBox.Location.X, nameBox.Location.Y);

            var autoHideBox = this.AddCheckBox(nameof(AutoHide), "Auto-hide HUD after (sec)");
            autoHideBox.Top -= 2;
            this.AttachFieldValueChangeEvent(nameof(AutoHide), this.Autohide_OnChange);
            // The number box has no label of its own and sits on the checkbox's row, as set up by
            // the next two lines.
            var autoHideTimeoutBox = this.AddNumberBox(nameof(AutoHideTimeout), null, 1, 120, 1, 88);
            // Starts the number box 5 px past the checkbox's preferred width, so longer checkbox
            // text pushes the box right.
            autoHideTimeoutBox.Left = autoHideBox.Left + autoHideBox.PreferredSize.Width + 5;
            // Gives both controls the same top, then lowers the checkbox by half the height
            // difference to centre it; with a 24 px number box and a 20 px checkbox the checkbox
            // moves down 2 px.
            autoHideBox.Top = (autoHideTimeoutBox.Top = autoHideBox.Top) + (autoHideTimeoutBox.Height - autoHideBox.Height) / 2;

            this.AddGroupBox("HUD Elements");
            // Each visibility combo gets its own copy of Hud.ElementVisibility, while the style
            // combos below get the config lists directly; GetElementVisibility only recognises the
            // items "Show", "Toggle" and "Hide".
            this.AddComboBox(nameof(Minimap), "Minimap visibility", new List<string>(Hud.ElementVisibility));
            this.AttachFieldValueChangeEvent(nameof(Minimap), this.ShowMinimap_OnChange);
            this.AddComboBox("MinimapStyle", "Minimap style", Hud.MinimapStyles);
            this.AddComboBox("TicketsStyle", "Minimap ticket count style", Hud.TicketsStyle);
            // Top += 5 adds a small gap after the minimap-related group of combos.
            this.AddComboBox(nameof(Ammo), "Ammo count and vehicle interface", new List<string>(Hud.ElementVisibility)).Top += 5;
            this.AddComboBox(nameof(Crosshair), "Crosshair and hit indicator", new List<string>(Hud.ElementVisibility));
            this.AddComboBox(nameof(Killfeed), "Killfeed", new List<string>(Hud.ElementVisibility));
            this.AddComboBox(nameof(Chat), "Chat", new List<string>(Hud.ElementVisibility));
            this.AddComboBox(nameof(Notifications), "Notifications", new List<string>(Hud.ElementVisibility));
            this.AddComboBox(nameof(Nametags), "Nametags and 3D icons", new List<string>(Hud.ElementVisibility));
            this.AttachFieldValueChangeEvent(nameof(Nametags), this.ShowNametags_OnChange);
            this.AddNumberBox(nameof(NametagsMaxDistance), "Nametags max distance", 0, 50, 5);
            this.AddComboBox(nameof(ServerMessages), "Server messages", new List<string>(Hud.ElementVisibility));
            this.AddComboBox(nameof(DeviationInd), "Deviation indicator", new List<string>(Hud.ElementVisibility));
            this.AddCheckBox(nameof(ChatOutline), "Enable chat/killfeed/notifications text outline").Top  += 5;
            this.AddCheckBox(nameof(AdminMsgPosRight), "Display server messages on the right side");
        }

        /// <summary>
        /// Runs after CreateControls, looking the controls up by the names given there; the button
        /// goes 10 px right of the text box and 2 px higher, so a taller button lines up with it.
        /// </summary>
        protected override void PostCreateControls()
        {
            var button = this.GetFieldByName("ChangeHotkey").PrimaryControl as Button;
            var textBox = this.GetFieldByName("HotkeyName").PrimaryControl as TextBox;

            button.Left = textBox.Right + 10;
            button.Top = textBox.Top - 2;
        }

        /// <summary>
        /// Reads the field up to three times and maps the text to a number; an unknown value or
        /// null falls through to 1, the same as Show.
        /// </summary>
        private int GetElementVisibility(string field)
        {
            if ((string)this[field] == "Show")
                return 1;
            else if ((string)this[field] == "Toggle")
                return 2;
            else if ((string)this[field] == "Hide")
                return 0;
            return 1;
        }

        /// <summary>
        /// Any value other than 0 or 2, for example 5 or -1, lands on the default label shared with
        /// case 1 and is written as "Show".
        /// </summary>
        private void SetElementVisibility(string field, int value)
        {
            switch (value)
            {
                case 0:
                    this[field] = "Hide";
                    break;
                case 1:
                default:
                    this[field] = "Show";
                    break;
                case 2:
                    this[field] = "Toggle";
                    break;
            }
        }

        /// <summary>
        /// Sets every field from the Hud config before the Update calls at the end, so enable
        /// states reflect the loaded values.
        /// </summary>
        protected override void InitData()
        {
            this.IsModified = Hud.NeedsSaving;
            // Folds two flags into one combo item: both true gives "Bars & Numbers", neither gives
            // "None"; PushData splits the text back, so "None" clears both flags.
            this["TicketsStyle"] = Hud.TicketsAsNumbers && Hud.TicketsAsBars
                ? "Bars & Numbers" 
                : Hud.TicketsAsNumbers 
                    ? "Numbers" 
                    : Hud.TicketsAsBars
                        ? "Bars"
                        : "None";
            this.RoundMinimap = Hud.RoundMinimap;
            // Toggle wins over the show flag: ToggleNametags true gives 2 whatever ShowNameTags
            // is, otherwise ShowNameTags gives 1 and anything else 0.
            this.Nametags = Hud.ToggleNametags ? 2 : (Hud.ShowNameTags == true ? 1 : 0);
            this.ChatOutline = Hud.ChatOutline;
            this.AdminMsgPosRight = Hud.AdminMsgPosRight;

            this.Ammo = Hud.Ammo;
            this.Killfeed = Hud.Killfeed;
            this.Chat = Hud.Chat;
            this.Notifications = Hud.Notifications;
            this.Crosshair = Hud.Crosshair;
            this.ServerMessages = Hud.ServerMessages;
            this.DeviationInd = Hud.DeviationInd;
            this.Minimap = Hud.Minimap;
            // A stored timeout of 0 or less means auto-hide is off; there is no separate flag.
            this.AutoHide = Hud.AutohideTimeout > 0;
            this.HotkeyEnabled = Hud.HudHotkey != 0;
            // When auto-hide is off the box shows 5 seconds instead of the stored 0, which is
            // outside the box's 1 to 120 range.
            this.AutoHideTimeout = this.AutoHide ? Hud.AutohideTimeout : 5;
            this.NametagsMaxDistance = Hud.NametagsMaxDistance;
            // A stored hotkey of 0 means disabled; the box then shows H so there is a key ready if
            // the user enables it, but PushData writes 0 again unless HotkeyEnabled is checked.
            Keys key = (Keys)(this.HotkeyEnabled ? Hud.HudHotkey : (int)Keys.H);
            this.SelectedHotkey = key;
            this["HotkeyName"] = GetKeyName(key);
            // UpdateHotkeyOptions already ends by calling UpdateAutoHideOptions, so the last call
            // repeats that work.
            this.UpdateMinimapOptions();
            this.UpdateNametagsOptions();
            this.UpdateHotkeyOptions();
            this.UpdateAutoHideOptions();
        }

        /// <summary>
        /// Reverse of InitData: every field maps back onto the Hud property it was loaded from.
        /// </summary>
        public override void PushData()
        {
            string ticketsStyle = (string)this["TicketsStyle"];
            Hud.TicketsAsNumbers = ticketsStyle == "Numbers" || ticketsStyle == "Bars & Numbers";
            Hud.TicketsAsBars = ticketsStyle == "Bars" || ticketsStyle == "Bars & Numbers";
            Hud.RoundMinimap = this.RoundMinimap;
            // Nametags 2 sets both flags, 1 sets only ShowNameTags and 0 clears both, which
            // InitData reads back as the same number.
            Hud.ToggleNametags = (this.Nametags == 2);
            Hud.ShowNameTags = (this.Nametags > 0);
            Hud.ChatOutline = this.ChatOutline;
            Hud.AdminMsgPosRight = this.AdminMsgPosRight;
            // Reads the same field as the HotkeyEnabled property; a disabled hotkey is stored as
            // 0, the value InitData treats as off.
            Hud.HudHotkey = (bool)this["HotkeyEnabled"] ? this.ToVirtualKeyCode(this.SelectedHotkey) : 0;

            Hud.Minimap = this.Minimap;
            Hud.Ammo = this.Ammo;
            Hud.Killfeed = this.Killfeed;
            Hud.Chat = this.Chat;
            Hud.Notifications = this.Notifications;
            Hud.Crosshair = this.Crosshair;
            Hud.ServerMessages = this.ServerMessages;
            Hud.DeviationInd = this.DeviationInd;
            // Auto-hide off is saved as timeout 0; this depends on the AutoHide field alone, not
            // on HotkeyEnabled, even though the UI disables AutoHide without the hotkey.
            Hud.AutohideTimeout = this.AutoHide ? this.AutoHideTimeout : 0;
            Hud.NametagsMaxDistance = this.NametagsMaxDistance;
        }

        /// <summary>
        /// Each of these handlers is attached to one field in CreateControls and only re-runs the
        /// matching Update method, so enable states follow the user's edits.
        /// </summary>
        private void ShowMinimap_OnChange(object sender, EventArgs e)
        {
            this.UpdateMinimapOptions();
        }

        private void ShowNametags_OnChange(object sender, EventArgs e)
        {
            this.UpdateNametagsOptions();
        }

        private void HotkeyEnable_OnChange(object sender, EventArgs e)
        {
            this.UpdateHotkeyOptions();
        }

        private void Autohide_OnChange(object sender, EventArgs e)
        {
            this.UpdateAutoHideOptions();
        }

        /// <summary>
        /// Minimap style and ticket style are disabled only when the minimap is Hide (0); Toggle
        /// and Show keep them editable.
        /// </summary>
        private void UpdateMinimapOptions()
        {
            if (this.Minimap == 0)
            {
                this.GetFieldByName("MinimapStyle").Disable();
                this.GetFieldByName("TicketsStyle").Disable();
            }
            else
            {
                this.GetFieldByName("MinimapStyle").Enable();
                this.GetFieldByName("TicketsStyle").Enable();
            }
        }

        /// <summary>
        /// Max distance is disabled only for Hide; Toggle, like Show, keeps it editable.
        /// </summary>
        private void UpdateNametagsOptions()
        {
            if (this.Nametags == 0)
                this.GetFieldByName(nameof(this.NametagsMaxDistance)).Disable();
            else
                this.GetFieldByName(nameof(this.NametagsMaxDistance)).Enable();
        }

        /// <summary>
        /// The hotkey box, its button and the AutoHide checkbox all follow HotkeyEnabled; the
        /// timeout depends on both checkboxes, so it is refreshed here too.
        /// </summary>
        private void UpdateHotkeyOptions()
        {
            if (this.HotkeyEnabled == true)
            {
                this.GetFieldByName("ChangeHotkey").Enable();
                this.GetFieldByName("HotkeyName").Enable();
                this.GetFieldByName("AutoHide").Enable();
            }
            else
            {
                this.GetFieldByName("ChangeHotkey").Disable();
                this.GetFieldByName("HotkeyName").Disable();
                this.GetFieldByName("AutoHide").Disable();
            }
            this.UpdateAutoHideOptions();
        }

        private void UpdateAutoHideOptions()
        {
            // The timeout is editable only when auto-hide is checked and the hotkey is enabled;
            // either one off disables it.
            if (this.AutoHide == true && this.HotkeyEnabled == true)
                this.GetFieldByName(nameof(this.AutoHideTimeout)).Enable();
            else
                this.GetFieldByName(nameof(this.AutoHideTimeout)).Disable();
        }
        /// <summary>
        /// Lets code outside the page know whether the next key press should be handed to
        /// setHotkey.
        /// </summary>
        public bool isAwaitingInput()
        {
            return this.changingHotkey;
        }

        /// <summary>
        /// The same button starts and cancels capture: the first click saves and clears the box
        /// text and relabels it Cancel; the second restores the text and leaves SelectedHotkey
        /// unchanged.
        /// </summary>
        private void ButtonChooseHotkey_Click(object sender, EventArgs e)
        {
            var button = this.GetFieldByName("ChangeHotkey").PrimaryControl as Button;
            var textBox = this.GetFieldByName("HotkeyName").PrimaryControl as TextBox;

            if (this.changingHotkey)
            {
                this.changingHotkey = false;
                button.Text = "Change";
                textBox.Text = this.prevHotkeyName;
                return;
            }
            else
            {
                this.changingHotkey = true;
                button.Text = "Cancel";
                this.prevHotkeyName = textBox.Text;
                textBox.Text = "";
            }
        }

        /// <summary>
        /// Turns a key message's WParam and LParam into a Keys value that tells left from right for
        /// Shift, Control and Alt; all other keys keep the WParam value as is.
        /// </summary>
        private Keys VirtualKeyToKeys(IntPtr vk, IntPtr lParam)
        {
            Keys key;
            // In a keystroke message's lParam, bits 16 to 23 hold the scan code and bit 24 the
            // extended-key flag; for lParam 0x011D0001 that gives scan code 0x1D with extended
            // set.
            uint scanCode = (uint)((lParam.ToInt32() & 0x00ff0000) >> 16);
            bool extended = (lParam.ToInt32() & 0x1000000) != 0;

            switch (vk.ToInt32())
            {
                case (int)Keys.ShiftKey:
                    key = (Keys)MapVirtualKey(scanCode, 3);
                    break;
                case (int)Keys.ControlKey:
                    // For Control and Alt the extended flag marks the right-hand key, so the
                    // example lParam with ControlKey gives RControlKey; Shift carries no such
                    // flag, which is why it goes through MapVirtualKey with the scan code.
                    key = extended ? Keys.RControlKey : Keys.LControlKey;
                    break;
                case (int)Keys.Menu:
                    key = extended ? Keys.RMenu : Keys.LMenu;
                    break;
                default:
                    key = (Keys)vk.ToInt32();
                    break;
            }
            return key;
        }
        /// <summary>
        /// Called with a key message while capture is active; Escape puts back the previous name
        /// without changing SelectedHotkey, and any other key becomes the new hotkey. Either way
        /// capture ends and the button reads Change again.
        /// </summary>
        public void setHotkey(nint WParam, nint LParam)
        {
            Keys key = this.VirtualKeyToKeys(WParam, LParam);
            string keyName = GetKeyName(key);
            var button = this.GetFieldByName("ChangeHotkey").PrimaryControl as Button;
            var textBox = this.GetFieldByName("HotkeyName").PrimaryControl as TextBox;
            if (key == Keys.Escape)
                textBox.Text = this.prevHotkeyName;
            else
            {
                this.SelectedHotkey = key;
                textBox.Text = keyName;
            }
            this.changingHotkey = false;
            button.Text = "Change";
        }

        /// <summary>
        /// Folds modifier-flag spellings back into plain virtual key codes; Keys.Control |
        /// ControlKey | ShiftKey | LButton equals Control | ControlKey, since 0x10 | 0x01 | 0x11 is
        /// 0x11, so both map to ControlKey. Side-specific keys such as LShiftKey pass through
        /// unchanged.
        /// </summary>
        private int ToVirtualKeyCode(Keys key)
        {
            switch (key)
            {
                case Keys.Shift:
                case Keys.Shift | Keys.ShiftKey:
                    return (int)Keys.ShiftKey;
                case Keys.Control:
                case Keys.Control | Keys.ControlKey | Keys.ShiftKey | Keys.LButton:
                    return (int)Keys.ControlKey;
                case Keys.Alt:
                case Keys.Alt | Keys.ShiftKey | Keys.RButton:
                    return (int)Keys.Menu;
                default:
                    return (int)key;
            }
        }
        /// <summary>
        /// Gives the text shown in the hotkey box; letters and function keys use the enum name, as
        /// in "A" or "F5", the rest use fixed text, some keys give empty text or null, and any key
        /// not listed throws.
        /// </summary>
        private static string GetKeyName(Keys key)
        {
            switch (key)
            {
                case Keys.None:
                    return "";
                // Letters: A-Z
                case Keys.A:
                case Keys.B:
                case Keys.C:
                case Keys.D:
                case Keys.E:
                case Keys.F:
                case Keys.G:
                case Keys.H:
                case Keys.I:
                case Keys.J:
                case Keys.K:
                case Keys.L:
                case Keys.M:
                case Keys.N:
                case Keys.O:
                case Keys.P:
                case Keys.Q:
                case Keys.R:
                case Keys.S:
                case Keys.T:
                case Keys.U:
                case Keys.V:
                case Keys.W:
                case Keys.X:
                case Keys.Y:
                case Keys.Z:
                    return Enum.GetName(typeof(Keys), key);
                // Numbers: 0-9
                case Keys.D0: return "0";
                case Keys.D1: return "1";
                case Keys.D2: return "2";
                case Keys.D3: return "3";
                case Keys.D4: return "4";
                case Keys.D5: return "5";
                case Keys.D6: return "6";
                case Keys.D7: return "7";
                case Keys.D8: return "8";
                case Keys.D9: return "9";
                case Keys.NumPad0: return "Number Pad 0";
                case Keys.NumPad1: return "Number Pad 1";
                case Keys.NumPad2: return "Number Pad 2";
                case Keys.NumPad3: return "Number Pad 3";
                case Keys.NumPad4: return "Number Pad 4";
                case Keys.NumPad5: return "Number Pad 5";
                case Keys.NumPad6: return "Number Pad 6";
                case Keys.NumPad7: return "Number Pad 7";
                case Keys.NumPad8: return "Number Pad 8";
                case Keys.NumPad9: return "Number Pad 9";
                // Various
                case Keys.Add: return "Number Pad +";
                case Keys.Subtract: return "Number Pad -";
                case Keys.Divide: return "Number Pad /";
                case Keys.Multiply: return "Number Pad *";
                case Keys.Space: return "Spacebar";
                case Keys.Decimal: return "Number Pad .";
                // Function keys
                case Keys.F1:
                case Keys.F2:
                case Keys.F3:
                case Keys.F4:
                case Keys.F5:
                case Keys.F6:
                case Keys.F7:
                case Keys.F8:
                case Keys.F9:
                case Keys.F10:
                case Keys.F11:
                case Keys.F12:
                case Keys.F13:
                case Keys.F14:
                case Keys.F15:
                case Keys.F16:
                case Keys.F17:
                case Keys.F18:
                case Keys.F19:
                case Keys.F20:
                case Keys.F21:
                case Keys.F22:
                case Keys.F23:
                case Keys.F24:
                    return Enum.GetName(typeof(Keys), key);
                // Control keys
                case Keys.Up: return "Up Arrow";
                case Keys.Down: return "Down Arrow";
                case Keys.Left: return "Left Arrow";
                case Keys.Right: return "Right Arrow";
                case Keys.PageUp: return "Page Up";
                case Keys.PageDown: return "Page Down";
                case Keys.Home: return "Home";
                case Keys.End: return "End";
                case Keys.Back: return "Backspace";
                case Keys.Tab: return "Tab";
                case Keys.Escape: return "Escape";
                case Keys.Return: return "Enter";
                // Three spellings of the same key share one name; they match the modifier forms
                // folded in ToVirtualKeyCode.
                case Keys.ShiftKey:
                case Keys.Shift:
                case Keys.Shift | Keys.ShiftKey:
                    return "Shift";
                case Keys.LShiftKey: return "Left Shift";
                case Keys.RShiftKey: return "Right Shift";
                case Keys.ControlKey:
                case Keys.Control:
                case Keys.Control | Keys.ControlKey | Keys.ShiftKey | Keys.LButton:
                    return "Control";
                case Keys.LControlKey:
                    return "Left Control";
                case Keys.RControlKey:
                    return "Right Control";
                case Keys.Menu:
                case Keys.Alt:
                case Keys.Alt | Keys.ShiftKey | Keys.RButton:
                    return "Alt";
                case Keys.LMenu:
                    return "Left Alt";
                case Keys.RMenu:
                    return "Right Alt";
                case Keys.Pause: return "Pause";
                case Keys.CapsLock: return "Caps Lock";
                case Keys.NumLock: return "Num Lock";
                case Keys.Scroll: return "Scroll Lock";
                case Keys.PrintScreen: return "Print Screen";
                case Keys.Insert: return "Insert";
                case Keys.Delete: return "Delete";
                case Keys.Help: return "Help";
                case Keys.LWin: return "Left Windows";
                case Keys.RWin: return "Right Windows";
                case Keys.Apps: return "Context Menu";
                case Keys.BrowserBack: return "Browser Back";
                case Keys.BrowserFavorites: return "Browser Favorites";
                case Keys.BrowserForward: return "Browser Forward";
                case Keys.BrowserHome: return "Browser Home";
                case Keys.BrowserRefresh: return "Browser Refresh";
                case Keys.BrowserSearch: return "Browser Search";
                case Keys.BrowserStop: return "Browser Stop";
                case Keys.VolumeDown: return "Volume Down";
                case Keys.VolumeMute: return "Volume Mute";
                case Keys.VolumeUp: return "Volume Up";
                case Keys.MediaNextTrack: return "Next Track";
                case Keys.Play: return "Play";
                case Keys.MediaPlayPause: return "Play";
                case Keys.MediaPreviousTrack: return "Previous Track";
                case Keys.MediaStop: return "Stop";
                case Keys.SelectMedia: return "Select Media";
                // These input-method keys return null, so the text box text is set to null when
                // one is captured.
                case Keys.KanaMode: return null;
                case Keys.JunjaMode: return null;
                case Keys.FinalMode: return null;
                case Keys.HanjaMode: return null;
                case Keys.IMEConvert: return null;
                case Keys.IMEModeChange: return null;
                case Keys.IMENonconvert: return null;
                case Keys.IMEAccept: return null;
                case Keys.Zoom: return "Zoom";
                case Keys.LaunchMail: return "Launch Mail";
                case Keys.LaunchApplication1: return "Launch Favorite Application 1";
                case Keys.LaunchApplication2: return "Launch Favorite Application 2";
                case Keys.OemSemicolon: return ";";
                case Keys.OemQuestion: return "?";
                case Keys.Oemtilde: return "~";
                case Keys.OemOpenBrackets: return "[";
                case Keys.OemPipe: return "|";
                case Keys.OemCloseBrackets: return "]";
                case Keys.OemQuotes: return "'";
                case Keys.OemBackslash: return "/";
                case Keys.Oemplus: return "+";
                case Keys.OemMinus: return "-";
                case Keys.Oemcomma: return ",";
                // Ambiguous keys
                case Keys.OemPeriod: return ".";
                case Keys.OemClear: return "";
                case Keys.Oem8: return "";
                // Uninteresting
                case Keys.XButton1: // mouse
                case Keys.XButton2:
                case Keys.MButton:
                case Keys.LineFeed:
                case Keys.Clear:
                case Keys.ProcessKey:
                case Keys.Separator:
                case Keys.Packet:
                case Keys.Attn:
                case Keys.Crsel:
                case Keys.Exsel:
                case Keys.EraseEof:
                case Keys.Cancel:
                case Keys.Select:
                case Keys.Print:
                case Keys.Execute:
                case Keys.Sleep:
                case Keys.NoName:
                case Keys.Pa1:
                case Keys.Modifiers:
                case Keys.KeyCode:
                case Keys.RButton:
                case Keys.LButton:
                    return "";
                default:
                    // The message is the enum name of the key; a value with no name in Keys gives
                    // a null message.
                    throw new NotSupportedException(Enum.GetName(typeof(Keys), key));
            }
        }
    }
}
