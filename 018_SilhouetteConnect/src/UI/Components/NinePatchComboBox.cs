/*
 * Owner-drawn drop-down list whose items are rendered offscreen. The base DrawItem handling first
 * draws each item's content into an inset area of a bitmap the size of the item. That content is
 * then framed by an outline bitmap chosen by selection state and ArrowDirection, and the finished
 * bitmap is copied onto the control. ArrowDirection picks the left or right outline and which side
 * keeps an extra 8-unit margin.
 */
using System.Drawing;
using System.Windows.Forms;
using Silhouette.Connect.Properties;

namespace Silhouette.Connect.UI.Components
{
    public class NinePatchComboBox : ComboBox
    {
        /// <summary>
        /// Outline images for selected and unselected items, one pair per arrow side, each built
        /// from a resource image when the control is created.
        /// </summary>
        NinePatchBitmap selectedBackgroundLeft = new NinePatchBitmap(Resources.listbox_item_selected_outline_left, 100, 35);
        NinePatchBitmap unselectedBackgroundLeft = new NinePatchBitmap(Resources.listbox_item_unselected_outline_left, 100, 35);
        NinePatchBitmap selectedBackgroundRight = new NinePatchBitmap(Resources.listbox_item_selected_outline_right, 100, 35);
        NinePatchBitmap unselectedBackgroundRight = new NinePatchBitmap(Resources.listbox_item_unselected_outline_right, 100, 35);

        public NinePatchComboBox()
        {
            // DropDownList makes the closed box show the selected item through the same owner
            // drawing instead of an edit field; OwnerDrawFixed is needed for OnDrawItem to run.
            DropDownStyle = ComboBoxStyle.DropDownList;
            IntegralHeight = false;
            DrawMode = DrawMode.OwnerDrawFixed;
            ArrowDirection = ArrowDirection.Right;
        }

        public ArrowDirection ArrowDirection { get; set; }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // Coordinates are local to the item, because drawing goes into a bitmap of the item's
            // size that is only afterwards copied to e.Bounds.
            var borderedRectangle = new Rectangle(0, 0, e.Bounds.Width, e.Bounds.Height);
            using (var b = new Bitmap(borderedRectangle.Width, borderedRectangle.Height))
            {
                using (var offscreenGraphics = Graphics.FromImage(b))
                {
                    offscreenGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    offscreenGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                    offscreenGraphics.FillRectangle(Brushes.White, borderedRectangle);

                    // Content area: 10 in on each side, and 8 more off the width. Example, item
                    // 200 by 50: (10,10,180,30), then width 172, and for Left X becomes 18 so the
                    // spare 8 is on the left.
                    borderedRectangle.Inflate(-10, -10);
                    borderedRectangle.Width -= 8;
                    if (this.ArrowDirection == ArrowDirection.Left)
                    {
                        borderedRectangle.X += 8;
                    }
                    var offscreenEventArgs = new DrawItemEventArgs(offscreenGraphics, e.Font, borderedRectangle, e.Index, e.State, e.ForeColor, e.BackColor);
                    // DrawItem subscribers draw into the offscreen bitmap using the inset bounds,
                    // not the real item bounds.
                    base.OnDrawItem(offscreenEventArgs);

                    // Undoing the 8-unit shift and width and then inflating by 5 puts the outline
                    // 5 inside the item edges: for the 200 by 50 item, (5,5,190,40).
                    if (this.ArrowDirection == ArrowDirection.Left)
                    {
                        borderedRectangle.X -= 8;
                    }

                    borderedRectangle.Width += 8;
                    borderedRectangle.Inflate(5, 5);
                    // The outline is drawn after the content so it lies on top of it.
                    if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                    {
                        if (this.ArrowDirection == ArrowDirection.Left)
                        {
                            selectedBackgroundLeft.Draw(offscreenGraphics, borderedRectangle);
                        }
                        else
                        {
                            selectedBackgroundRight.Draw(offscreenGraphics, borderedRectangle);
                        }
                    }
                    else
                    {
                        if (this.ArrowDirection == ArrowDirection.Left)
                        {
                            unselectedBackgroundLeft.Draw(offscreenGraphics, borderedRectangle);
                        }
                        else
                        {
                            unselectedBackgroundRight.Draw(offscreenGraphics, borderedRectangle);
                        }
                    }
                    // Copied unscaled because the bitmap already has the item's size.
                    e.Graphics.DrawImageUnscaled(b, e.Bounds.X, e.Bounds.Y);
                }
            }
        }
    }
}
