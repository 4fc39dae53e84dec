/*
 * Data for one TabListBox row: title, image, optional image for the selected state, and the
 * Control linked to the tab. The shorter constructor leaves ReverseImage null, so TabListBox falls
 * back to Image.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Silhouette.Connect.UI.Components
{
    public class TabListBoxItem
    {
        public string Title { get; set; }
        public Image Image { get; set; }
        public Control View { get; set; }
        public Image ReverseImage { get; set; }
        public TabListBoxItem(string title, Image image, Image reverseImage, Control view)
        {
            ReverseImage = reverseImage;
            Title = title;
            Image = image;
            View = view;
        }

        public TabListBoxItem(string title, Image image, Control view) : this(title, image, null, view)
        {
        }
    }
}
