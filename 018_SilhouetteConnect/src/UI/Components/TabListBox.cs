/*
 * Owner-drawn list box used as a vertical tab strip, where each 96-high row shows a
 * TabListBoxItem's image and title. A selected row gets a dark blue fill with white text, and any
 * other row a white fill with black text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Silhouette.Connect.UI.Components
{
    public class TabListBox : ListBox
    {
        Brush unselectedBrush = Brushes.White;
        Brush selectedBrush = new SolidBrush(Color.FromArgb(45, 45, 133));
        Color textUnselectedColor = Color.Black;
        Color textSelectedColor = Color.White;

        public TabListBox()
        {
            BorderStyle = BorderStyle.None;
            IntegralHeight = false;
            DrawMode = DrawMode.OwnerDrawFixed;
            ItemHeight = 96;
            ScrollAlwaysVisible = false;
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            // Full repaint on every selection change, so the previously selected row loses its
            // highlight at once.
            Invalidate();
            Update();
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            var selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;

            // The fill is drawn even for index -1, which is passed when the list is empty.
            if (selected)
            {
                e.Graphics.FillRectangle(selectedBrush, e.Bounds);
            }
            else
            {
                e.Graphics.FillRectangle(unselectedBrush, e.Bounds);
            }

            if (e.Index >= 0 && e.Index < Items.Count)
            {
                // Items must be TabListBoxItem instances, or this cast throws.
                var listItem = (TabListBoxItem)Items[e.Index];
                var text = listItem.Title;
                // Selected rows use ReverseImage when it is set, else Image.
                var image = selected ? listItem.ReverseImage ?? listItem.Image : listItem.Image;
                // Image 28 in from the left and vertically centred; the title starts at 94 and
                // fills the rest of the row.
                e.Graphics.DrawImage(image, e.Bounds.X + 28, e.Bounds.Y + (e.Bounds.Height - image.Height) / 2);
                using (var textBrush = new SolidBrush(selected ? textSelectedColor : textUnselectedColor))
                {
                    var format = new StringFormat();
                    format.Alignment = StringAlignment.Near;
                    format.LineAlignment = StringAlignment.Center;
                    e.Graphics.DrawString(text, GaltetecTheme.NormalFont, textBrush, new Rectangle(e.Bounds.X + 94, e.Bounds.Y, e.Bounds.Width - 94, e.Bounds.Height), format);
                }
            }
        }
    }
}
