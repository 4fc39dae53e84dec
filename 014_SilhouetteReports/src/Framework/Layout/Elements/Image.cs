namespace Silhouette.Reports.Framework.Layout.Elements
{
    using System.Drawing;
    using Silhouette.Reports.Framework.Renderer;

    public class Image : Element
    {
        // The path to the image within the PDF, eg /Resources/Images/logo.bmp
        public string Src { get; set; }

        // The path to the image on disk
        public string Path { get; set; }

        // Desired drawn width of the image. If both width and height are specified then
        // the image will be distorted if the calculated aspect ratio of width/height does not
        // match that of the image itself
        public int? Width { get; set; }

        // Desired drawn height of the image. If both width and height are specified then
        // the image will be distorted if the calculated aspect ratio of width/height does not
        // match that of the image itself
        public int? Height { get; set; }

        public bool ShowMissingImage { get; set; }

        public Image()
        {
            this.ShowMissingImage = false;
        }

        public override void Draw(IDrawingContext context)
        {
            // Size is computed against the full bounds before alignment, so a Src or Path image is
            // measured again on every draw.
            var minSize = this.CalculateMinimumSize(context, context.Bounds.Size);
            context.DrawRectangle(context.Bounds, this.Background, System.Drawing.Color.Empty, 0);

            // Align places the measured size inside the bounds; the drawn size is not clamped, so
            // an image larger than its bounds is not shrunk here.
            var imgRect = this.Align(context, minSize);

            if (!string.IsNullOrEmpty(this.Src))
            {
                // A Src resource that is not a Bitmap gives null from the cast and is passed on to
                // DrawImage unchanged.
                var bmp = context.GetResource(this.Src) as Bitmap;
                context.DrawImage(imgRect, bmp, this.ShowMissingImage);
            }
            else if (!string.IsNullOrEmpty(this.Path))
            {
                context.DrawImage(imgRect, this.Path, this.ShowMissingImage);
            }

            this.DrawingComplete = true;
        }

        public override System.Drawing.Size CalculateActualSize(IDrawingContext context, System.Drawing.Size max)
        {
            return this.CalculateMinimumSize(context, max);
        }

        public override System.Drawing.Size CalculateMinimumSize(IDrawingContext context, System.Drawing.Size max)
        {
            // If there is a specified size for both width and height then just use
            // that
            if (this.Width != null && this.Height != null)
            {
                // Width and Height are used only as a pair; if just one is set it is ignored and
                // the natural pixel size is returned.
                return new System.Drawing.Size(this.Width.Value, this.Height.Value);
            }

            if (!string.IsNullOrEmpty(this.Src))
            {
                var bmp = context.GetResource(this.Src) as Bitmap;
                
                // If bmp is null that wsi probably because context.GetResource return a SharpPDF.pdfImage
                // rather than a bitmap. This will need to updated at some point with a function to Get the 
                // image info but until that's implemented this will just return this as 0,0
                if (bmp == null)
                {
                    // A zero size means a layout container may give this image no space at all.
                    return new System.Drawing.Size(0, 0);
                }

                return new System.Drawing.Size(bmp.Width, bmp.Height);
            }

            if (!string.IsNullOrEmpty(this.Path))
            {
                // Loading from Path opens the file on every size request, and the bitmap is
                // disposed once its dimensions are read.
                using (var bmp = new System.Drawing.Bitmap(this.Path))
                {
                    return new System.Drawing.Size(bmp.Width, bmp.Height);
                }
            }

            // With neither Src nor Path set the image takes no space but still paints its
            // background.
            return new System.Drawing.Size(0, 0);
        }
    }
}
