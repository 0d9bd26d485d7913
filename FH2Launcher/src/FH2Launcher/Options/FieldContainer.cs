/*
 * Wraps one WinForms input control on an options page, with an optional caption label and an
 * optional trailing button, so a page can read and write its value generically and a
 * GroupBoxContainer can lay it out. Subclasses map the untyped Value property and the change-event
 * hookup onto a check box, radio button, combo box, text box or numeric box; the button and label
 * wrappers carry no value. Layout happens in two stages. First the group box sets the primary
 * control's Left/Top. Then AdjustControls receives the widest label width, shifts the control past
 * its label, sizes it according to RightAnchor and places the secondary button after it. Setters
 * that must clamp or cut an incoming value raise the owning page's IsModified flag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using FH2Common;

namespace FH2Launcher.Options
{
    /*
     * Base FieldContainer Class
     */

    public abstract class FieldContainer
    {
        /// <summary>
        /// Untyped on purpose: each subclass casts PrimaryControl with "as" to the control type it
        /// expects. A mismatched control yields null, and any access then throws
        /// NullReferenceException.
        /// </summary>
        public abstract object Value { get; set; }

        /// <summary>
        /// Hooks the handler to the control event that signals a change to the value the subclass
        /// exposes; the button and label wrappers ignore the handler.
        /// </summary>
        public abstract void AttachValueChangeEvent(EventHandler e);


        /// <summary>
        /// The page whose IsModified flag the text and numeric setters raise when they have to
        /// alter a supplied value.
        /// </summary>
        public PageBase Owner { get; protected set; }

        public Control PrimaryControl { get; protected set; }
        public Label LabelControl { get; protected set; }
        /// <summary>
        /// Null unless AddSecondaryButton is called. Init clears it, so the button can only be
        /// added after construction.
        /// </summary>
        public Button SecondaryButton { get; protected set; }

        /// <summary>
        /// Settable from outside because GroupBoxContainer.AddField switches RightBorder to Middle
        /// for left-column fields and back to RightBorder for right-column fields.
        /// </summary>
        public RightBorderAnchor RightAnchor { get; set; }
        /// <summary>
        /// Read only for the FixedWidth anchor; the RightBorder and Middle anchors derive the width
        /// from the group box's client width instead.
        /// </summary>
        public int PrimaryWidth { get; protected set; }

        /// <summary>
        /// Horizontal gap in pixels between the primary control's right edge and the secondary
        /// button.
        /// </summary>
        private const int SECONDARY_BUTTON_SPACE = 5;


        /// <summary>
        /// Unlabelled variant. The default width of 0 matters only with FixedWidth, and
        /// ButtonContainer passes the button's own width for that case.
        /// </summary>
        public FieldContainer(PageBase owner, Control primaryControl,
            RightBorderAnchor rightAnchor, int width = 0)
        {
            Init(owner, primaryControl, null, rightAnchor, width);
        }

        public FieldContainer(PageBase owner, Control primaryControl,
            string labelText, int width = -1)
        {
            // A negative width, the default -1, stretches the control to the group box's right
            // border. Any other width is kept fixed: for example, width 80 gives FixedWidth with
            // PrimaryWidth 80.
            var rightAnchor = (width < 0) ? RightBorderAnchor.RightBorder : RightBorderAnchor.FixedWidth;
            Init(owner, primaryControl, labelText, rightAnchor, width);
        }

        /// <summary>
        /// Shared by both constructors. A null or empty caption leaves LabelControl null, so that
        /// field gets no label and is not shifted by AdjustControls.
        /// </summary>
        private void Init(PageBase owner, Control primaryControl, string labelText, RightBorderAnchor rightAnchor, int width)
        {
            this.Owner = owner;
            this.PrimaryControl = primaryControl;
            AddLabel(labelText);
            this.SecondaryButton = null;
            this.RightAnchor = rightAnchor;
            this.PrimaryWidth = width;
        }


        /// <summary>
        /// Appends a colon to the caption, so "Name" becomes "Name:". AutoSize makes the label's
        /// Width follow its text, and PlaceControls relies on that width.
        /// </summary>
        public Label AddLabel(string labelText)
        {
            if (string.IsNullOrEmpty(labelText))
                LabelControl = null;
            else
                LabelControl = new Label() { Text = (labelText + ":"), AutoSize = true };
            return LabelControl;
        }

        public Button AddSecondaryButton(string namePrefix, string text, int width)
        {
            // The name combines the prefix with the primary control's Name, which ties the button
            // to its field. The height is at least 23 px, or more if the text needs it. This must
            // be called before the field is passed to GroupBoxContainer.AddField, which adds only
            // the controls that exist at that moment.
            SecondaryButton = new Button() { Name = namePrefix + PrimaryControl.Name, Text = text, AutoSize = true };
            SecondaryButton.Size = new Size(width, Math.Max(23, SecondaryButton.PreferredSize.Height));
            return SecondaryButton;
        }


        /// <summary>
        /// Called from GroupBoxContainer.PlaceControls once every field has been added. It relies
        /// on the Left/Top that AddField gave PrimaryControl.
        /// </summary>
        public void AdjustControls(int maxLabelWidth, int clientWidth)
        {
            if (LabelControl != null)
            {
                // The label takes the control's current Left, nudged by LABEL_HOFFSET (-3), and is
                // centred vertically on the control's height.
                LabelControl.Location = new Point(
                    PrimaryControl.Left + GroupBoxContainer.LABEL_HOFFSET,
                    PrimaryControl.Top + (PrimaryControl.Height - LabelControl.Height) / 2
                    );
                // Moves the control right by the widest label in the group box, so every labelled
                // control in that group starts at the same x.
                PrimaryControl.Location = new Point(
                    LabelControl.Left + maxLabelWidth,
                    PrimaryControl.Top
                    );
            }

            // With AutoSize the control keeps whatever size it already has.
            if (RightAnchor != RightBorderAnchor.AutoSize)
            {
                int width = 0;
                switch (RightAnchor)
                {
                    case RightBorderAnchor.FixedWidth:
                        width = PrimaryWidth;
                        break;
                    case RightBorderAnchor.RightBorder:
                        // Example: client width 400 and control Left 100 give 400 - 100 - 12 =
                        // 288; an 80-px secondary button reduces that to 288 - 5 - 80 = 203.
                        width = clientWidth - PrimaryControl.Left - GroupBoxContainer.RIGHT_BORDER_SPACE;
                        if (SecondaryButton != null)
                            width -= SECONDARY_BUTTON_SPACE + SecondaryButton.Width;
                        break;
                    case RightBorderAnchor.Middle:
                        // Ends the field at the left column's right edge. With client width 400
                        // and Left 100: (400 - 10) / 2 = 195, and 195 - 100 = 95.
                        width = (clientWidth - GroupBoxContainer.SPACE_BETWEEN_COLUMNS) / 2 - PrimaryControl.Left;
                        if (SecondaryButton != null)
                            width -= SECONDARY_BUTTON_SPACE + SecondaryButton.Width;
                        break;
                }
                // Only the width changes; the height the control already has is kept.
                PrimaryControl.Size = new Size(width, PrimaryControl.Height);
            }

            if (SecondaryButton != null)
            {
                // The button sits 5 px right of the resized control, centred vertically on it, so
                // it is placed only after the width is final.
                SecondaryButton.Location = new Point(
                    PrimaryControl.Right + SECONDARY_BUTTON_SPACE,
                    PrimaryControl.Top + (PrimaryControl.Height - SecondaryButton.Height) / 2
                    );
            }
        }


        public void Enable()
        {
            ChangeEnabledState(true);
        }

        public void Disable()
        {
            ChangeEnabledState(false);
        }

        /// <summary>
        /// The label and the button follow the control's state so the whole field greys out
        /// together. Each property is written only when it differs from the requested state.
        /// </summary>
        private void ChangeEnabledState(bool enabled)
        {
            if (PrimaryControl.Enabled != enabled)
                PrimaryControl.Enabled = enabled;
            if (LabelControl != null && LabelControl.Enabled != enabled)
                LabelControl.Enabled = enabled;
            if (SecondaryButton != null && SecondaryButton.Enabled != enabled)
                SecondaryButton.Enabled = enabled;
        }
    }


    /*
     * Derived FieldContainer Classes
     */

    public class CheckBoxContainer : FieldContainer
    {
        public override object Value
        {
            // Value is the boxed Checked flag. The setter unboxes to bool, so any non-bool value
            // throws InvalidCastException.
            get { return (PrimaryControl as CheckBox).Checked; }
            set { (PrimaryControl as CheckBox).Checked = (bool)value; }
        }

        public override void AttachValueChangeEvent(EventHandler e)
        {
            (PrimaryControl as CheckBox).CheckedChanged += e;
        }

        /// <summary>
        /// Uses the AutoSize anchor with no label, because the check box shows its own text and
        /// keeps its natural size.
        /// </summary>
        public CheckBoxContainer(PageBase owner, CheckBox primaryControl)
            : base(owner, primaryControl, RightBorderAnchor.AutoSize)
        {
        }
    }

    public class RadioButtonContainer : FieldContainer
    {
        public override object Value
        {
            // Works the same way as the check box wrapper. CheckedChanged fires both when the
            // button becomes checked and when it becomes unchecked.
            get { return (PrimaryControl as RadioButton).Checked; }
            set { (PrimaryControl as RadioButton).Checked = (bool)value; }
        }

        public override void AttachValueChangeEvent(EventHandler e)
        {
            (PrimaryControl as RadioButton).CheckedChanged += e;
        }

        public RadioButtonContainer(PageBase owner, RadioButton primaryControl)
            : base(owner, primaryControl, RightBorderAnchor.AutoSize)
        {
        }
    }

    public class ComboBoxContainer : FieldContainer
    {
        /// <summary>
        /// The meaning depends on DropDownStyle. The editable DropDown style exposes free text.
        /// DropDownList exposes the selected item, or SelectedValue when ValueMember is set for
        /// data binding. The Simple style reads as null, and setting it does nothing.
        /// </summary>
        public override object Value
        {
            get {
                var cb = (PrimaryControl as ComboBox);
                switch (cb.DropDownStyle)
                {
                    case ComboBoxStyle.DropDown:
                        return cb.Text;
                    case ComboBoxStyle.DropDownList:
                        return string.IsNullOrEmpty(cb.ValueMember) ? cb.SelectedItem : cb.SelectedValue;
                }
                return null;
            }
            set {
                var cb = (PrimaryControl as ComboBox);
                switch (cb.DropDownStyle)
                {
                    case ComboBoxStyle.DropDown:
                        // A value that matches an item selects that item; otherwise the selection
                        // is cleared. Text is then assigned in both cases, so free text is kept. A
                        // null value makes ToString throw.
                        if (cb.Items.Contains(value))
                            cb.SelectedItem = value;
                        else
                            cb.SelectedIndex = -1;
                        cb.Text = value.ToString();
                        break;
                    case ComboBoxStyle.DropDownList:
                        if (string.IsNullOrEmpty(cb.ValueMember))
                            cb.SelectedItem  = value;
                        else
                            cb.SelectedValue = value;
                        break;
                }
            }
        }

        public override void AttachValueChangeEvent(EventHandler e)
        {
            // The event matches what Value reads: TextChanged for the editable style and
            // SelectedValueChanged for lists. The style must therefore be set before this is
            // called; a Simple box gets no handler.
            var cb = (PrimaryControl as ComboBox);
            switch (cb.DropDownStyle)
            {
                case ComboBoxStyle.DropDown:
                    cb.TextChanged += e;
                    break;
                case ComboBoxStyle.DropDownList:
                    cb.SelectedValueChanged += e;
                    break;
            }
        }

        public ComboBoxContainer(PageBase owner, ComboBox primaryControl, string labelText, int width = -1)
            : base(owner, primaryControl, labelText, width)
        {
        }
    }

    public class TextBoxContainer : FieldContainer
    {
        public override object Value
        {
            get { return (PrimaryControl as TextBox).Text; }
            set {
                var box = (PrimaryControl as TextBox);
                // Text longer than MaxLength is cut and the page is marked modified. For example,
                // MaxLength 5 and "abcdefg" give "abcde".
                var text = value.ToString();
                if (text.Length > box.MaxLength)
                {
                    box.Text = text.Substring(0, box.MaxLength);
                    Owner.IsModified = true;
                }
                else
                    box.Text = text;
            }
        }

        public override void AttachValueChangeEvent(EventHandler e)
        {
            (PrimaryControl as TextBox).TextChanged += e;
        }

        public TextBoxContainer(PageBase owner, TextBox primaryControl, string labelText, int width = -1)
            : base(owner, primaryControl, labelText, width)
        {
        }
    }

    public class NumberBoxContainer : FieldContainer
    {
        public override object Value
        {
            // The decimal is truncated to int. The setter unboxes to int, so the value must be a
            // boxed int; a boxed long, for example, throws.
            get { return (int)(PrimaryControl as NumericUpDown).Value; }
            set {
                var box = (PrimaryControl as NumericUpDown);
                var num = (decimal)(int)value;
                // Out-of-range numbers are clamped rather than rejected, and the page is marked
                // modified. With Minimum 0 and Maximum 100, setting 150 stores 100.
                if (num < box.Minimum)
                {
                    box.Value = box.Minimum;
                    Owner.IsModified = true;
                }
                else if (num > box.Maximum)
                {
                    box.Value = box.Maximum;
                    Owner.IsModified = true;
                }
                else
                    box.Value = num;
            }
        }

        public override void AttachValueChangeEvent(EventHandler e)
        {
            (PrimaryControl as NumericUpDown).ValueChanged += e;
        }

        public NumberBoxContainer(PageBase owner, NumericUpDown primaryControl, string labelText, int width = -1)
            : base(owner, primaryControl, labelText, width)
        {
        }
    }

    public class ButtonContainer : FieldContainer
    {
        /// <summary>
        /// A plain button holds no option value: reading gives null and writing is ignored.
        /// </summary>
        public override object Value
        {
            get { return null; }
            set { }
        }

        public override void AttachValueChangeEvent(EventHandler e)
        {
        }

        /// <summary>
        /// FixedWidth with the button's current width, so AdjustControls keeps the button at its
        /// designed size.
        /// </summary>
        public ButtonContainer(PageBase owner, Button primaryControl)
            : base(owner, primaryControl, RightBorderAnchor.FixedWidth, primaryControl.Width)
        {
        }
    }

    public class LabelContainer : FieldContainer
    {
        public override object Value
        {
            get { return null; }
            set { }
        }

        public override void AttachValueChangeEvent(EventHandler e)
        {
        }

        /// <summary>
        /// Static text with no value. GroupBoxContainer.AddField caps a Label's MaximumSize so long
        /// text wraps inside its column.
        /// </summary>
        public LabelContainer(PageBase owner, Label primaryControl)
            : base(owner, primaryControl, RightBorderAnchor.AutoSize)
        {
        }
    }
}
