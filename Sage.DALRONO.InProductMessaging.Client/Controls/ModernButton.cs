/*
 * An owner-drawn button that fills its background colour and then layers images chosen from three
 * flags: mouse over, pressed and focused. The focus, mouse and click overrides each update a flag
 * and call Invalidate, so OnPaint redraws with the new state. Enter or space raises a click just
 * as a mouse click does. Clicking clears the focus flag, so after a click the hover image shows
 * only while the mouse is over the button.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Sage.DALRONO.InProductMessaging.Client.Controls
{
    public class ModernButton : UserControl
    {
        /// <summary>
        /// Paint state, updated only by the overrides below and read only in OnPaint.
        /// </summary>
        bool _mouseOver = false;
        bool _buttonPressed = false;
        bool _hasFocus = false;
        public Image Image { get; set; }
        public Image HoverBackgroundImage { get; set; }
        public Image PressedBackgroundImage { get; set; }
        public Image DisabledImage { get; set; }
        /// <summary>
        /// The one colour keyed out as transparent in every image drawn.
        /// </summary>
        public Color Transparency { get; set; }
        public PictureBoxSizeMode SizeMode { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Fills the background first so that keyed-out pixels show the back colour rather than
            // the previous frame.
            using (SolidBrush br = new SolidBrush(this.BackColor))
            {
                e.Graphics.FillRectangle(br, DisplayRectangle);
            }

            using (ImageAttributes imageAttributes = new ImageAttributes())
            {
                // Giving the same colour as both the low and high bound makes exactly that colour
                // transparent.
                imageAttributes.SetColorKey(Transparency, Transparency);

                // Disabled drawing needs a DisabledImage; without one, a disabled button falls
                // through to the normal branch and still shows hover and pressed images.
                if (!this.Enabled && DisabledImage != null)
                {
                    // Disabled
                    Rectangle rect = this.ClientRectangle;
                    // Insets 2 pixels on each side: a 40x30 client area becomes 36x26 at offset
                    // (2,2).
                    rect.Inflate(-2, -2);
                    e.Graphics.DrawImage(DisabledImage, rect, 0, 0, DisabledImage.Width, DisabledImage.Height, GraphicsUnit.Pixel, imageAttributes);
                }
                else
                {
                    // Hover or focussed
                    if (_mouseOver || _hasFocus)
                    {
                        // The pressed image is drawn only while the mouse is over the button or it
                        // has focus. Pressing and then dragging off shows no background image.
                        if (_buttonPressed)
                        {
                            if (PressedBackgroundImage != null)
                            {
                                // Background images are stretched from their full source size to
                                // the whole client area, without the inset.
                                e.Graphics.DrawImage(PressedBackgroundImage, this.ClientRectangle, 0, 0
                                    , PressedBackgroundImage.Width, PressedBackgroundImage.Height
                                    , GraphicsUnit.Pixel, imageAttributes);
                            }
                        }
                        else
                        {
                            if (HoverBackgroundImage != null)
                            {
                                e.Graphics.DrawImage(HoverBackgroundImage, this.ClientRectangle, 0, 0
                                    , HoverBackgroundImage.Width, HoverBackgroundImage.Height, GraphicsUnit.Pixel
                                    , imageAttributes);
                            }
                        }
                    }

                    // Normal
                    if (Image != null)
                    {
                        // The main image is drawn over any background image, inset by 2 pixels, in
                        // every enabled state.
                        Rectangle rectBitmap = this.ClientRectangle; 
                        rectBitmap.Inflate(-2, -2);

                        e.Graphics.DrawImage(Image, rectBitmap, 0, 0, Image.Width, Image.Height, GraphicsUnit.Pixel, imageAttributes);
                    }
                }
            }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            _hasFocus = true;
            this.Invalidate();
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            _hasFocus = false;
            this.Invalidate();
            base.OnLostFocus(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            _mouseOver = true;
            this.Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _mouseOver = false;
            this.Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Any mouse button sets and clears the pressed flag, not only the left one.
            _buttonPressed = false;
            this.Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            _buttonPressed = true;
            this.Invalidate();
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // enter or space causes a click
            if (e.KeyChar == '\r' || e.KeyChar == ' ')
            {
                // Passes null as the event data, so Click handlers receive a null EventArgs for
                // keyboard clicks.
                OnClick(null);
                e.Handled = true;
            }

            // The base call still runs after marking Handled, so KeyPress subscribers see Handled
            // set to true.
            base.OnKeyPress(e);
        }

        protected override void OnClick(EventArgs e)
        {
            // Does not call Invalidate; the focus highlight disappears on the next repaint and
            // stays off until focus is gained again.
            _hasFocus = false; // make sure a focus ring isn't drawn.
            base.OnClick(e);
        }
    }
}
