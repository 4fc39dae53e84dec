/*
 * Draws a panel's single decoration on top of its normal painting: a one-pixel divider along one
 * edge or a rounded border filling the client area, chosen by Style. Each panel builds its own
 * three nine-patch bitmaps from resources when it is created. On every paint it picks one of them
 * along with a target rectangle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Silhouette.Connect.Properties;

namespace Silhouette.Connect.UI.Components
{
    public class NinePatchPanel : System.Windows.Forms.Panel
    {
        private PanelStyle style;
        private NinePatchBitmap horizontalDivider = new NinePatchBitmap(Resources.divider_line_horz, 179, 1);
        private NinePatchBitmap verticalDivider = new NinePatchBitmap(Resources.divider_line_vert, 1, 179);
        private NinePatchBitmap roundedBorder = new NinePatchBitmap(Resources.border, 24, 24);

        public NinePatchPanel() : base()
        {
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.UserPaint, true);
        }

        public PanelStyle Style
        {
            get
            {
                return style;
            }
            set
            {
                // Assigning the current value does nothing, so repeated sets cause no repaint.
                if (style != value)
                {
                    style = value;

                    this.Invalidate();
                    this.Update();
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // base.OnPaint raises the Paint event first, so the decoration is drawn over anything
            // its handlers draw.
            base.OnPaint(e);

            var r = Rectangle.Empty;
            NinePatchBitmap bmp = null;
            // Dividers take a one-pixel strip along the chosen edge, sized from Bounds, and
            // Rounded stretches the border over the whole client area. A 200 by 50 panel with
            // HorizontalBottom draws into (0, 49, 200, 1).
            switch (style)
            {
                case PanelStyle.VerticalLeft:
                    bmp = verticalDivider;
                    r = new Rectangle(0, 0, 1, Bounds.Height);
                    break;
                case PanelStyle.VerticalRight:
                    bmp = verticalDivider;
                    r = new Rectangle(Bounds.Width - 1, 0, 1, Bounds.Height);
                    break;
                case PanelStyle.HorizontalTop:
                    bmp = horizontalDivider;
                    r = new Rectangle(0, 0, Bounds.Width, 1);
                    break;
                case PanelStyle.HorizontalBottom:
                    bmp = horizontalDivider;
                    r = new Rectangle(0, Bounds.Height - 1, Bounds.Width, 1);
                    break;
                case PanelStyle.Rounded:
                    bmp = roundedBorder;
                    r = ClientRectangle;
                    break;
                // Any PanelStyle not listed throws during paint, so a new style needs a case here.
                default:
                    throw new NotImplementedException();
            }

            bmp.Draw(e.Graphics, r);
        }
    }
}
