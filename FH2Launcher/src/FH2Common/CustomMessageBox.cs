using System.Collections.Generic;
using System.Windows.Forms;

namespace FH2Common
{
    public class CustomMessageBoxButtonInfo
    {
        public string Text;
        public bool ShowAdminShield;
    }

    /// <summary>
    /// What CustomMessageBoxForm shows: texts, icon and buttons. Show returns the index of the
    /// chosen button in the order they were added; closing the box counts as the last button.
    /// </summary>
    public class CustomMessageBox
    {
        public static class ButtonIndex
        {
            public const int Btn0 = 0;
            public const int Btn1 = 1;
            public const int Btn2 = 2;
        }

        public Form Owner;
        public string Text;
        public string BoldText;
        public CustomMessageBoxIcons IconType = CustomMessageBoxIcons.NONE;
        public List<CustomMessageBoxButtonInfo> Buttons = new List<CustomMessageBoxButtonInfo>();
        public CustomMessageBoxButtonInfo DefaultButton;

        public CustomMessageBox(Form owner)
        {
            Owner = owner;
        }

        public void AddButton(string text, bool isDefault = false, bool showAdminShield = false)
        {
            var button = new CustomMessageBoxButtonInfo() { Text = text, ShowAdminShield = showAdminShield };
            Buttons.Add(button);

            // Without a default the first button takes [Enter].
            if(isDefault || DefaultButton == null)
                DefaultButton = button;
        }

        public int Show()
        {
            using(var form = new CustomMessageBoxForm(this))
            {
                form.ShowDialog(Owner);
                return form.SelectedButtonIndex;
            }
        }

        public static int Show(Form owner, string text, CustomMessageBoxIcons iconType, string buttonText)
        {
            var msgBox = new CustomMessageBox(owner) { Text = text, IconType = iconType };
            msgBox.AddButton(buttonText);
            return msgBox.Show();
        }
    }
}
