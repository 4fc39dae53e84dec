/*
 * A mutable integer rectangle given by its top-left corner and size. Right and Bottom are derived
 * from those on each read, so they always match Left, Top, Width and Height.
 */
namespace Silhouette.Processing.BoundaryDetection
{
    public class RectI
    {
        public RectI()
        {
        }

        public RectI(int x, int y, int width, int height)
        {
            Left = x;
            Top = y;
            Width = width;
            Height = height;
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>
        /// Exclusive edge: a rectangle at Left 10 with Width 5 has Right 15.
        /// </summary>
        public int Right
        {
            get { return Left + Width; }
        }

        public int Bottom
        {
            get { return Top + Height; }
        }
    }
}
