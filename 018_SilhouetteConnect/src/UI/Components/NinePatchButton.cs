/*
 * Implements a self-painted button whose look comes from a static table of nine-patch backgrounds
 * keyed by ButtonStyle. Mouse handlers keep the pressed and mouseOver flags current and call
 * Invalidate then Update, so each change repaints at once. OnPaint reads those flags with Enabled
 * and Selected to choose the disabled, pressed or normal background, then layers the image, focus
 * ring, selection ring and text. Holding the left button with AutoRepeat on starts a timer whose
 * ticks raise Click until release or disable. Orb style pins the size at 40 by 40 and draws no
 * text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using Silhouette.Connect.Properties;

namespace Silhouette.Connect.UI.Components
{
    public class NinePatchButton : System.Windows.Forms.Button
    {
        /// <summary>
        /// True while the cursor is inside the client area; the pressed background needs this and
        /// pressed together.
        /// </summary>
        private bool mouseOver;
        /// <summary>
        /// Set by a left mouse down and cleared by a left mouse up or by the cursor leaving the
        /// control.
        /// </summary>
        private bool pressed;
        private bool selected;
        private bool autoRepeat;
        private ButtonStyle style;
        private Image disabledImage;
        private int paddingImageTextGap = 10;
        /// <summary>
        /// Runs only from a left mouse down with AutoRepeat on until the next mouse up, a tick
        /// while disabled, or AutoRepeat being turned off.
        /// </summary>
        private Timer timerAutoRepeat;

        [Category("Auto Repeat")]
        [Description("Should the click event handler trigger multiple times if the mouse button is held down over the button.")]
        [DefaultValue(false)]
        public bool AutoRepeat
        {
            get
            {
                return autoRepeat;
            }
            // Turning auto-repeat off stops a running timer at once; turning it on starts nothing
            // until the next left mouse down.
            set
            {
                if (this.autoRepeat != value)
                {
                    this.autoRepeat = value;

                    if (!this.autoRepeat)
                    {
                        timerAutoRepeat.Enabled = false;
                    }
                }
            }
        }

        [Category("Auto Repeat")]
        [Description("Time (in milliseconds) between click events when the mouse button is held down over the button.")]
        [DefaultValue(62)]
        public int RepeatInterval
        {
            // Copied into the timer at each left mouse down, so a change takes effect from the
            // next press; the constructor sets 128.
            get; set;
        }

        public ButtonStyle Style
        {
            get
            {
                return this.style;
            }

            // Invalidate followed by Update repaints synchronously instead of waiting for the next
            // paint message; the other appearance setters follow the same pattern.
            set
            {
                this.style = value;

                this.Invalidate();
                this.Update();
            }
        }

        public Image DisabledImage
        {
            get
            {
                return this.disabledImage;
            }

            set
            {
                this.disabledImage = value;

                this.Invalidate();
                this.Update();
            }
        }

        /// <summary>
        /// A selected button paints the pressed background and the selection ring whatever the
        /// mouse state.
        /// </summary>
        public bool Selected
        {
            get
            {
                return this.selected;
            }

            set
            {
                this.selected = value;

                this.Invalidate();
                this.Update();
            }
        }

        [Category("Layout")]
        [Description("The spacing between the button image and the button text.")]
        public int PaddingImageTextSpacing
        {
            get
            {
                return this.paddingImageTextGap;
            }

            set
            {
                this.paddingImageTextGap = value;
                this.Invalidate();
                this.Update();
            }
        }

        /// <summary>
        /// UserPaint with AllPaintingInWmPaint and OptimizedDoubleBuffer sends all drawing through
        /// OnPaint into a back buffer. ResizeRedraw repaints the whole control on every size
        /// change, so the nine-patch is stretched again.
        /// </summary>
        public NinePatchButton()
        {
            this.RepeatInterval = 128;
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.UserPaint, true);

            this.SuspendLayout();

            this.Image = null;
            this.DisabledImage = null;
            this.TextAlign = ContentAlignment.MiddleLeft;
            this.Size = new Size(40, 40);

            // Created without an interval; OnMouseDown copies RepeatInterval into it before
            // enabling it.
            this.timerAutoRepeat = new System.Windows.Forms.Timer();
            this.timerAutoRepeat.Tick += this.TimerAutoRepeat_Tick;

            this.ResumeLayout(true);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // The timer stops for any mouse button, before the button check below, so releasing
            // any button ends a repeat.
            timerAutoRepeat.Enabled = false;

            base.OnMouseUp(e);

            if (e.Button != System.Windows.Forms.MouseButtons.Left)
            {
                return;
            }

            this.pressed = false;
            this.Invalidate();
            this.Update();
        }

        private void TimerAutoRepeat_Tick(object sender, EventArgs e)
        {
            // Ticks raise Click directly, and the first repeat comes one interval after the press.
            // These clicks come on top of the one Button raises when the left button is released
            // over it.
            if (this.Enabled)
            {
                // Trigger a new click event.
                OnClick(EventArgs.Empty);
            }
            else
            {
                // No longer enabled. Stop the Timer.
                this.timerAutoRepeat.Enabled = false;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only the left button sets pressed or starts repeating; other buttons just pass
            // through to the base handler.
            base.OnMouseDown(e);

            if (e.Button != System.Windows.Forms.MouseButtons.Left)
            {
                return;
            }

            this.pressed = true;
            this.Invalidate();
            this.Update();

            if (this.AutoRepeat)
            {
                this.timerAutoRepeat.Interval = this.RepeatInterval;
                this.timerAutoRepeat.Enabled = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs mevent)
        {
            base.OnMouseMove(mevent);
            // The control keeps receiving moves while a button is held, even outside it. This test
            // therefore drops the pressed look when the cursor is dragged off and restores it on
            // return.
            this.mouseOver = this.ClientRectangle.Contains(mevent.Location);
            this.Invalidate();
            this.Update();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Leaving clears pressed too, so returning without a new press shows the normal
            // background.
            this.mouseOver = false;
            this.pressed = false;
            this.Invalidate();
            this.Update();
        }

        /// <summary>
        /// Repaints to switch between the disabled and enabled background, image and text colour.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            this.Invalidate();
            this.Update();
        }

        /// <summary>
        /// Focus changes repaint so the focus ring drawn in OnPaint appears or disappears.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            this.Invalidate();
            this.Update();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            this.Invalidate();
            this.Update();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // Orb style forces 40 by 40. Assigning Size raises OnResize again, but the size then
            // matches, so the re-entry stops after one step.
            if (style == ButtonStyle.Orb)
            {
                if (this.Width != 40 || this.Height != 40)
                {
                    this.Size = new Size(40, 40);
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            this.OnPaintBackground(e);
            var g = e.Graphics;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // Style must be a key of buttonStyles, or the dictionary indexer throws
            // KeyNotFoundException. Disabled wins over everything. Because && binds tighter than
            // ||, the pressed background shows when pressed with the cursor inside, or whenever
            // Selected is set.
            if (!this.Enabled)
            {
                buttonStyles[style].DisabledBackground.Draw(e.Graphics, this.ClientRectangle);
            }
            else if (pressed && mouseOver || selected)
            {
                buttonStyles[Style].PressedBackground.Draw(e.Graphics, this.ClientRectangle);
            }
            else
            {
                // Draw normal background.
                buttonStyles[Style].NormalBackground.Draw(e.Graphics, this.ClientRectangle);
            }

            // Layers go background, image, focus ring, selection ring, then text, so the text
            // stays on top.
            if (this.Image != null)
            {
                DrawImage(e.Graphics);
            }

            if (this.Focused)
            {
                DrawHighLight(e.Graphics);
            }

            if (this.Selected)
            {
                DrawSelected(e.Graphics);
            }

            DrawText(g);
        }

        private void DrawImage(Graphics g)
        {
            Rectangle rect;
            // Orb draws the image at 80 percent, centred: a 32 by 32 image becomes 25 by 25 (25.6
            // truncated) at (7, 7) in a 40 by 40 button.
            if (style == ButtonStyle.Orb)
            {
                // Make image smaller a little.
                var width = (int)(this.Image.Width * 80.0 / 100.0);
                var height = (int)(this.Image.Height * 80.0 / 100.0);
                rect = new Rectangle((int)((this.Width - width) / 2.0), (int)((this.Height - height) / 2.0), width, height);
            }
            else
            {
                // Other styles keep the image's natural size, placed by ImageAlign and Padding.
                rect = this.CalculateBounds(this.ImageAlign, this.ClientSize, this.Image.Size);
            }

            // The Disabled style takes the disabled path even when the control is enabled. The
            // fallback order is DisabledImage, then DrawGreyscaleImage on the normal image.
            if (this.Enabled && this.Style != ButtonStyle.Disabled)
            {
                g.DrawImage(this.Image, rect);
                return;
            }

            if (this.DisabledImage != null)
            {
                g.DrawImage(this.DisabledImage, rect);
                return;
            }

            g.DrawGreyscaleImage(this.Image, rect);
        }

        /// <summary>
        /// Places content of its natural size in the container. Left and top alignment use the
        /// matching Padding edge, right and bottom subtract content size and padding, and centring
        /// splits the spare space and ignores padding. With container width 100, content 30 and
        /// right padding 5, x = 65; centred, x = 35. Content larger than the container yields
        /// negative offsets.
        /// </summary>
        private Rectangle CalculateBounds(ContentAlignment alignment, Size containerSize, Size contentSize)
        {
            var alignedRect = new Rectangle();
            int x = 0, y = 0;
            if (IsLeftAligned(alignment))
            {
                x = this.Padding.Left;
            }
            else if (IsRightAligned(alignment))
            {
                x = containerSize.Width - contentSize.Width - this.Padding.Right;
            }
            else
            {
                x = (int)((containerSize.Width - contentSize.Width) / 2.0);
            }

            if (IsTopAligned(alignment))
            {
                y = this.Padding.Top;
            }
            else if (IsBottomAligned(alignment))
            {
                y = containerSize.Height - contentSize.Height - this.Padding.Bottom;
            }
            else
            {
                y = (int)((containerSize.Height - contentSize.Height) / 2.0);
            }

            alignedRect = new Rectangle(x, y, contentSize.Width, contentSize.Height);
            return alignedRect;
        }

        private bool IsBottomAligned(ContentAlignment alignment)
        {
            // ContentAlignment members are distinct bit flags, so masking with the three members
            // of a row or column tests membership; Middle rows and Center columns match none of
            // the edge tests and fall to centring.
            return (alignment & (ContentAlignment.BottomCenter | ContentAlignment.BottomLeft | ContentAlignment.BottomRight)) != 0;
        }

        private bool IsTopAligned(ContentAlignment alignment)
        {
            return (alignment & (ContentAlignment.TopCenter | ContentAlignment.TopLeft | ContentAlignment.TopRight)) != 0;
        }

        private bool IsRightAligned(ContentAlignment alignment)
        {
            return (alignment & (ContentAlignment.BottomRight | ContentAlignment.MiddleRight | ContentAlignment.TopRight)) != 0;
        }

        private bool IsLeftAligned(ContentAlignment alignment)
        {
            return (alignment & (ContentAlignment.TopLeft | ContentAlignment.MiddleLeft | ContentAlignment.BottomLeft)) != 0;
        }

        /// <summary>
        /// Orb buttons draw no text. For other styles, the text is measured within the full control
        /// size and rounded up to whole pixels. It is then positioned by TextAlign and drawn into
        /// that rectangle, with an ellipsis when it does not fit.
        /// </summary>
        protected virtual void DrawText(Graphics g)
        {
            if (style != ButtonStyle.Orb)
            {
                var stringFormat = new StringFormat(StringFormat.GenericDefault)
                {
                    Trimming = StringTrimming.EllipsisCharacter
                };
                stringFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                // XOR flips LineLimit rather than clearing it, so the result depends on whether
                // GenericDefault carries that flag.
                stringFormat.FormatFlags ^= StringFormatFlags.LineLimit;

                // With UseMnemonic an ampersand underlines the next character; otherwise it is
                // drawn as typed.
                stringFormat.HotkeyPrefix = this.UseMnemonic ? HotkeyPrefix.Show : HotkeyPrefix.None;

                var size = g.MeasureString(this.Text, this.Font, new SizeF(this.Width, this.Height), stringFormat);
                RectangleF textRect = this.CalculateBounds(this.TextAlign, this.ClientSize, new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height)));

                if (this.Image != null)
                {
                    // When text and image share the left or right side, the text moves away by the
                    // image width plus the gap: a 24-pixel image with the default gap of 10 shifts
                    // it 34 pixels. Centred or mixed alignments get no shift.
                    if (this.IsLeftAligned(this.TextAlign) && this.IsLeftAligned(this.ImageAlign))
                    {
                        textRect.X += this.Image.Width + this.PaddingImageTextSpacing;
                    }
                    else if (this.IsRightAligned(this.TextAlign) && this.IsRightAligned(this.ImageAlign))
                    {
                        textRect.X -= this.Image.Width + this.PaddingImageTextSpacing;
                    }
                }

                // The colour comes from the current Style's table entry, and the brush is disposed
                // when the block ends.
                using (var brush = new SolidBrush(this.Enabled ? buttonStyles[Style].TextColour : buttonStyles[Style].DisabledTextColour))
                {
                    g.DrawString(this.Text, this.Font, brush, textRect, stringFormat);
                }
            }
        }

        /// <summary>
        /// Focus ring: a 2-pixel dark grey outline inset 4 pixels, an ellipse for Orb and a
        /// GetRoundRect path otherwise; the early return still disposes the pen.
        /// </summary>
        protected virtual void DrawHighLight(Graphics g)
        {
            var rect = (RectangleF)this.ClientRectangle;
            rect.Inflate(-4, -4);

            using (var pen = new Pen(Color.DarkGray, 2))
            {
                if (this.Style == ButtonStyle.Orb)
                {
                    g.DrawEllipse(pen, rect);
                    return;
                }

                g.DrawPath(pen, rect.GetRoundRect(4));
            }
        }

        /// <summary>
        /// Selection ring: a 3-pixel outline inset only 2 pixels, so it sits outside the focus
        /// ring, with the same Orb ellipse rule.
        /// </summary>
        protected virtual void DrawSelected(Graphics g)
        {
            var rect = (RectangleF)this.ClientRectangle;
            rect.Inflate(-2, -2);

            using (var pen = new Pen(Color.FromArgb(51, 51, 51), 3))
            {
                if (this.Style == ButtonStyle.Orb)
                {
                    g.DrawEllipse(pen, rect);
                    return;
                }

                g.DrawPath(pen, rect.GetRoundRect(3));
            }
        }

        /// <summary>
        /// One style's text colours and its three backgrounds, chosen in OnPaint by Enabled and the
        /// press state.
        /// </summary>
        private struct ButtonStyleInfo
        {
            /// <summary>
            /// Text colour.
            /// </summary>
            public Color TextColour;
            public Color DisabledTextColour;
            public NinePatchBitmap NormalBackground;
            public NinePatchBitmap PressedBackground;
            public NinePatchBitmap DisabledBackground;
        }

        /// <summary>
        /// Static, so every button shares these nine-patch bitmaps and none disposes them. Grey,
        /// Blue and Disabled split at 20 pixels and Orb at 18; Orb's disabled background reuses its
        /// pressed image.
        /// </summary>
        private static Dictionary<ButtonStyle, ButtonStyleInfo> buttonStyles = new Dictionary<ButtonStyle, ButtonStyleInfo>()
        {
            {
                ButtonStyle.Grey, new ButtonStyleInfo()
                {
                    TextColour = Color.FromArgb(0, 0, 50),
                    DisabledTextColour = Color.Gray,
                    NormalBackground = new NinePatchBitmap(Resources.button_normal, 20, 20),
                    PressedBackground = new NinePatchBitmap(Resources.button_normal_pressed, 20, 20),
                    DisabledBackground = new NinePatchBitmap(Resources.button_disabled, 20, 20)
                }
            },
            {
                ButtonStyle.Blue, new ButtonStyleInfo()
                {
                    TextColour = Color.White,
                    DisabledTextColour = Color.Gray,
                    NormalBackground = new NinePatchBitmap(Resources.button_normal_blue, 20, 20),
                    PressedBackground = new NinePatchBitmap(Resources.button_normal_blue_pressed, 20, 20),
                    DisabledBackground = new NinePatchBitmap(Resources.button_disabled, 20, 20)
                }
            },
            {
                ButtonStyle.Disabled, new ButtonStyleInfo()
                {
                    TextColour = Color.Gray,
                    DisabledTextColour = Color.Gray,
                    NormalBackground = new NinePatchBitmap(Resources.button_disabled, 20, 20),
                    PressedBackground = new NinePatchBitmap(Resources.button_disabled_pressed, 20, 20),
                    DisabledBackground = new NinePatchBitmap(Resources.button_disabled, 20, 20)
                }
            },
            {
                ButtonStyle.Orb, new ButtonStyleInfo()
                {
                    TextColour = Color.White,
                    DisabledTextColour = Color.Gray,
                    NormalBackground = new NinePatchBitmap(Resources.button_orb, 18, 18),
                    PressedBackground = new NinePatchBitmap(Resources.button_orb_pressed, 18, 18),
                    DisabledBackground = new NinePatchBitmap(Resources.button_orb_pressed, 18, 18)
                }
            }
        };
    }
}
