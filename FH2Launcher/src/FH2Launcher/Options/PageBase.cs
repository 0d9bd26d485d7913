/*
 * Builds one options page as a user control: subclass hooks create its fields, which are grouped
 * in boxes and looked up by control name. The constructor runs CreateControls and lets each group
 * box place its controls. It then runs PostCreateControls, stacks the boxes vertically, sizes the
 * page to the last box's bottom and registers the page with the owning form. Each Add* helper
 * wraps a new control in a field container and appends it to the most recently added group box, so
 * AddGroupBox must be called first. OnLoad fills values through InitData and only then hooks
 * change tracking, so values written by InitData do not trigger OnFieldValueChanged.
 */
using FH2Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace FH2Launcher.Options
{
    [DesignerCategory("")]
    public class PageBase : UserControl
    {
        /// <summary>
        /// Group boxes in creation order; the last one receives new fields and column-mode
        /// switches.
        /// </summary>
        private List<GroupBoxContainer> GroupBoxes;
        /// <summary>
        /// Maps both primary control names and secondary button names to their field; a repeated
        /// name makes Dictionary.Add throw ArgumentException.
        /// </summary>
        private Dictionary<string, FieldContainer> FieldSearch;
        /// <summary>
        /// One-entry cache holding the last field that was looked up or registered, checked before
        /// the dictionary.
        /// </summary>
        private FieldContainer CurrentField;
        public readonly OptionsForm Owner;

        /// <summary>
        /// Set by any tracked field change after OnLoad; subclasses may also preset it in InitData.
        /// </summary>
        public bool IsModified { get; set; }
        /// <summary>
        /// The base page supplies no message; subclasses override this to return text.
        /// </summary>
        public virtual string ModifiedMessage
        {
            get { return null; }
        }

        public PageBase(OptionsForm owner, Point location, int width)
        {
            Owner = owner;
            AutoSize = true;
            IsModified = false;
            Visible = false;
            GroupBoxes = new List<GroupBoxContainer>();
            FieldSearch = new Dictionary<string, FieldContainer>();
            CurrentField = null;
            Location = location;
            Width = width;

            // Layout is suspended so the many additions and repositionings below don't each
            // trigger a layout pass.
            SuspendLayout();

            CreateControls();

            int nextBoxTop = 0;
            // Controls are placed inside each box before PostCreateControls runs, so subclass
            // post-hooks can read final control positions.
            foreach (GroupBoxContainer gb in GroupBoxes)
                gb.PlaceControls();

            PostCreateControls();

            // Stack the group boxes.
            nextBoxTop = 0;
            // Each group box is placed at the top it receives and returns where the next box
            // starts.
            foreach (GroupBoxContainer gb in GroupBoxes)
                nextBoxTop = gb.Finalize(nextBoxTop);

            ResumeLayout(false);
            PerformLayout();

            // With no boxes the page collapses to zero height; otherwise it reaches the bottom of
            // the last stacked box.
            if (GroupBoxes.Count == 0)
                Height = 0;
            else
                Height = GroupBoxes.Last().BoxControl.Bottom;

            // Registration comes last, so the owner only ever receives a fully built and sized
            // page.
            Owner.RegisterPage(this);
        }

        protected virtual void CreateControls()
        {
        }

        protected virtual void PostCreateControls()
        {
        }

        /// <summary>
        /// Loads values first, then attaches modification tracking to every field except buttons
        /// and labels, which carry no editable value.
        /// </summary>
        public void OnLoad()
        {
            InitData();

            foreach (GroupBoxContainer gb in GroupBoxes)
            {
                foreach (FieldContainer fc in gb.FieldContainers)
                {
                    if (!(fc.PrimaryControl is Button) && !(fc.PrimaryControl is Label))
                        fc.AttachValueChangeEvent(new EventHandler(OnFieldValueChanged));
                }
            }
        }

        protected virtual void InitData()
        {
        }

        public virtual bool VerifyData()
        {
            return true;
        }

        /// <summary>
        /// The field is resolved by name, so an unknown name throws KeyNotFoundException; the
        /// message may be null.
        /// </summary>
        protected void OnControlError(string fieldName, string message = null)
        {
            Owner.OnControlError(this, GetFieldByName(fieldName).PrimaryControl, message);
        }

        public virtual void PushData()
        {
        }

        /// <summary>
        /// Returns the cached field if the name matches its primary control or its secondary
        /// button. Otherwise it looks the name up in the dictionary, which throws
        /// KeyNotFoundException for unknown names, and caches the result.
        /// </summary>
        public FieldContainer GetFieldByName(string name)
        {
            if (CurrentField != null)
            {
                if (CurrentField.PrimaryControl.Name == name)
                    return CurrentField;
                else if (CurrentField.SecondaryButton != null && CurrentField.SecondaryButton.Name == name)
                    return CurrentField;
            }
            CurrentField = FieldSearch[name];
            return CurrentField;
        }

        /// <summary>
        /// Forwards to the field container's Value, so subclasses can read and write any named
        /// field, e.g. this["LimitUploadSpeed"].
        /// </summary>
        public object this[string name]
        {
            get { return GetFieldByName(name).Value; }
            set { GetFieldByName(name).Value = value; }
        }

        public void AddGroupBox(string text)
        {
            // Each box is created as wide as the page.
            GroupBoxContainer gb = new GroupBoxContainer(text, Size.Width);
            GroupBoxes.Add(gb);
            Controls.Add(gb.BoxControl);
        }

        /// <summary>
        /// Only affects the most recently added group box.
        /// </summary>
        public void SwitchToTwoColumnMode()
        {
            GroupBoxes.Last().SwitchToTwoColumnMode();
        }

        public void SwitchToSingleColumnMode()
        {
            GroupBoxes.Last().SwitchToSingleColumnMode();
        }

        /// <summary>
        /// Controls without a name are not indexed, and a named primary control becomes the cached
        /// current field. Enumerable.Last throws InvalidOperationException if no group box has been
        /// added yet.
        /// </summary>
        private void RegisterFieldContainer(FieldContainer field)
        {
            if (!String.IsNullOrEmpty(field.PrimaryControl.Name))
            {
                FieldSearch.Add(field.PrimaryControl.Name, field);
                CurrentField = field;
            }
            if (field.SecondaryButton != null && !String.IsNullOrEmpty(field.SecondaryButton.Name))
                FieldSearch.Add(field.SecondaryButton.Name, field);
            GroupBoxes.Last().AddField(field);
        }

        public void AttachFieldValueChangeEvent(string name, EventHandler e)
        {
            GetFieldByName(name).AttachValueChangeEvent(e);
        }

        public CheckBox AddCheckBox(string name, string text)
        {
            CheckBox cb = new CheckBox()
            {
                Name = name,
                Height = 17,
                Text = text,
                AutoSize = true
            };

            CheckBoxContainer field = new CheckBoxContainer(this, cb);
            RegisterFieldContainer(field);
            return cb;
        }

        public RadioButton AddRadioButton(string name, string text)
        {
            RadioButton rb = new RadioButton()
            {
                Name = name,
                Height = 17,
                Text = text,
                AutoSize = true
            };

            RadioButtonContainer field = new RadioButtonContainer(this, rb);
            RegisterFieldContainer(field);
            return rb;
        }

        /// <summary>
        /// A width or maxLength of -1 means "not given": maxLength is applied only when
        /// non-negative, and width is passed to the container as is.
        /// </summary>
        public TextBox AddTextBox(string name, string labelText, int width = -1, int maxLength = -1)
        {
            TextBox tb = new TextBox()
            {
                Name = name
            };

            if (maxLength >= 0)
                tb.MaxLength = maxLength;

            TextBoxContainer field = new TextBoxContainer(this, tb, labelText, width);
            RegisterFieldContainer(field);
            return tb;
        }

        public TextBox AddPasswordBox(string name, string labelText, int width = -1)
        {
            TextBox tb = new TextBox()
            {
                Name = name,
                UseSystemPasswordChar = true,
            };

            TextBoxContainer field = new TextBoxContainer(this, tb, labelText, width);
            // The show/hide button is added before registration, so it is indexed under its own
            // name and its click handler can find the text box through that name.
            field.AddSecondaryButton("ShowHide", "Show", 50).Click += new EventHandler(ShowHidePassword_OnClick);
            RegisterFieldContainer(field);
            return tb;
        }

        public NumericUpDown AddNumberBox(string name, string labelText, int minValue, int maxValue, int increment = 1, int width = -1)
        {
            NumericUpDown nud = new NumericUpDown()
            {
                Name = name,
                Minimum = minValue,
                Maximum = maxValue,
                Increment = increment
            };

            NumberBoxContainer field = new NumberBoxContainer(this, nud, labelText, width);
            RegisterFieldContainer(field);
            return nud;
        }

        public ComboBox AddComboBox(string name, string labelText, object dataSource, int width = -1)
        {
            ComboBox cb = new ComboBox()
            {
                Name = name,
                DataSource = dataSource,
                DropDownStyle = ComboBoxStyle.DropDownList,
            };

            ComboBoxContainer field = new ComboBoxContainer(this, cb, labelText, width);
            RegisterFieldContainer(field);
            return cb;
        }
        /// <summary>
        /// Sizing is delegated to DialogBase with the requested width and a height of 25.
        /// </summary>
        public Button AddButton(string name, string text, EventHandler onClick, int width)
        {
            Button button = new Button()
            {
                Name = name,
                Text = text,
                AutoSize = true
            };
            DialogBase.AdjustButtonSize(button, width, 25);
            button.Click += onClick;

            ButtonContainer field = new ButtonContainer(this, button);
            RegisterFieldContainer(field);
            return button;
        }

        public Label AddLabel(string name, string text)
        {
            Label label = new Label()
            {
                Name = name,
                Text = text,
                AutoSize = true
            };

            LabelContainer field = new LabelContainer(this, label);
            RegisterFieldContainer(field);
            return label;
        }

        /// <summary>
        /// Toggles masking and the button caption; when revealing, it also focuses the text box.
        /// </summary>
        private void ShowHidePassword_OnClick(object sender, EventArgs e)
        {
            Button button = sender as Button;
            TextBox tb = GetFieldByName(button.Name).PrimaryControl as TextBox;
            tb.UseSystemPasswordChar = !tb.UseSystemPasswordChar;
            if (tb.UseSystemPasswordChar)
                button.Text = "Show";
            else
            {
                button.Text = "Hide";
                tb.Select();
            }
        }

        /// <summary>
        /// Any tracked edit marks the whole page as modified.
        /// </summary>
        private void OnFieldValueChanged(object sender, EventArgs e)
        {
            IsModified = true;
        }
    }
}
