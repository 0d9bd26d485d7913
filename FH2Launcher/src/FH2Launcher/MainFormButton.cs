/*
 * Draws an owner-painted image button with three visual states on a transparent background and
 * raises ClickityClick for a left click. The mouse overrides move the state between Normal, Hover
 * and Pressed, ChangeState repaints only when the state actually changes, and OnPaint picks the
 * image to draw from the current state. A click counts only when the left button is pressed and
 * then released over the control without the cursor leaving it in between. ClickityClick handlers
 * receive null as their event arguments.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FH2Launcher
{
    [System.ComponentModel.DesignerCategory("")]
    class MainFormButton : Control
    {
        Image NormalImage;
        Image HoverImage;
        Point ImageOffset;
        ButtonState State;

        /// <summary>
        /// Pressed drawing shifts the hover image by these offsets, so callers enlarge the control
        /// by the same amounts to keep the shifted image inside it.
        /// </summary>
        public const int BUTTON_PRESSED_HORZ_OFFSET = 1;
        public const int BUTTON_PRESSED_VERT_OFFSET = 1;

        enum ButtonState { Normal, Hover, Pressed };

        public event EventHandler ClickityClick;

        public MainFormButton(Image normalImage, Image hoverImage, int x, int y, int width, int height, int imageOffsetX, int imageOffsetY)
        {
            // A transparent back color lets the parent's background image show around the drawn
            // image.
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
            DoubleBuffered = true;
            State = ButtonState.Normal;
            NormalImage = normalImage;
            HoverImage = hoverImage;
            ImageOffset = new Point(imageOffsetX, imageOffsetY);
            Location = new Point(x, y);
            Size = new Size(width, height);
        }

        void ChangeState(ButtonState newState)
        {
            if (State == newState)
                return;
            State = newState;
            Invalidate();
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            ChangeState(ButtonState.Hover);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            ChangeState(ButtonState.Normal);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Only the left button enters Pressed, and other buttons leave the state as it is.
            if (e.Button == MouseButtons.Left)
                ChangeState(ButtonState.Pressed);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.Button == MouseButtons.Left)
            {
                if (ClientRectangle.Contains(e.Location))
                {
                    // Remember current state. If user holds the mouse button and drags
                    // the mouse off the button, the state reverts to 'normal' state.
                    // We should remember it to check below if the click should be triggered.
                    ButtonState prevState = State;

                    ChangeState(ButtonState.Hover);

                    // Trigger click event only if the cursor is on the button (otherwise the
                    // mouse was dragged and the event should be canceled.)
                    if (prevState == ButtonState.Pressed && ClickityClick != null)
                        ClickityClick(this, null);
                }
                else
                {
                    // Releasing outside the control drops the state back to Normal without a
                    // click.
                    ChangeState(ButtonState.Normal);
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Moving off the control while the button is held resets the state to Normal, and
            // coming back in only reaches Hover, so the later release no longer counts as a click.
            if (!ClientRectangle.Contains(e.Location))
                ChangeState(ButtonState.Normal);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            switch (State)
            {
                case ButtonState.Normal:
                    e.Graphics.DrawImage(NormalImage, ImageOffset.X, ImageOffset.Y);
                    break;
                case ButtonState.Hover:
                    e.Graphics.DrawImage(HoverImage, ImageOffset.X, ImageOffset.Y);
                    break;
                case ButtonState.Pressed:
                    // Pressed reuses the hover image, nudged one pixel down and one pixel right.
                    e.Graphics.DrawImage(HoverImage, ImageOffset.X + BUTTON_PRESSED_HORZ_OFFSET, ImageOffset.Y + BUTTON_PRESSED_VERT_OFFSET);
                    break;
            }

            // The base call comes after the drawing, so any Paint handlers draw on top of the
            // image.
            base.OnPaint(e);
        }
    }
}
