/*
 * A menu-style image button that passes its URL to Process.Start whenever it is clicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FH2Launcher
{
    [System.ComponentModel.DesignerCategory("")]
    class SocialButton : MainFormButton
    {
        String Url;

        public SocialButton(Image normalImage, Image hoverImage, int x, int y, int width, int height, int imageOffsetX, int imageOffsetY, String url)
            : base(normalImage, hoverImage, x, y, width, height, imageOffsetX, imageOffsetY)
        {
            Url = url;
            // Subscribing in the constructor ties every click of this button to opening its link.
            ClickityClick += OnClick;
        }

        void OnClick(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(Url);
        }
    }
}
