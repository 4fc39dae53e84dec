/*
 * Draws a small filled circle or square marker, six units across, placed three units in from the
 * left edge when HorizontalAlignment is Left and from the right edge otherwise. It draws only
 * through a PdfDrawingContext that has a page and a document, turning the region's top-down y into
 * page coordinates by subtracting it from the page height. With any other context it returns
 * without marking itself complete.
 */
namespace Silhouette.Reports.Framework.Layout.Elements
{
    using System.Drawing;
    using Silhouette.Reports.Framework.Renderer;
    using sharpPDF;

    public class Shape : Element
    {
        private readonly int padding = 3;
        private readonly int shapeSize = 6;

        private ShapeType shapeType;

        public ShapeType ShapeType
        {
            get => this.shapeType;
            set => this.shapeType = value;
        }

        public Color Colour { get; set; }

        public override void Draw(IDrawingContext context)
        {
            if (!(context is PDFRenderer.PdfDrawingContext pdfContext))
            {
                return;
            }

            if (pdfContext.Page == null || pdfContext.Document == null)
            {
                return;
            }

            var region = pdfContext.Region;

            var pdfColour = ColorUtils.ToPdfColor(this.Colour);

            var leftAligned = this.HorizontalAlignment == HorizontalAlignment.Left;

            switch (this.shapeType)
            {
                case ShapeType.Circle:
                {
                    int x = leftAligned
                        ? region.X + this.padding + (this.shapeSize / 2)
                        : region.Right - this.padding - (this.shapeSize / 2);
                    // Example: page height 842 and region Y 100 put the circle's centre at 739,
                    // one radius below the region's top edge.
                    int y = pdfContext.Page.height - region.Y - (this.shapeSize / 2);

                    pdfContext.Page.drawCircle(x, y, this.shapeSize / 2, pdfColour, pdfColour);
                    break;
                }

                case ShapeType.Square:
                {
                    int left = leftAligned
                        ? region.X + this.padding
                        : region.Right - this.padding - this.shapeSize;

                    // top and bottom are page coordinates, so top is the larger value.
                    int top = pdfContext.Page.height - region.Y;

                    int right = leftAligned
                        ? region.X + this.padding + this.shapeSize
                        : region.Right - this.padding;

                    int bottom = pdfContext.Page.height - region.Y - this.shapeSize;

                    pdfContext.Page.drawRectangle(left, top, right, bottom, pdfColour, pdfColour);
                    break;
                }

                default:
                    // Any other ShapeType throws before DrawingComplete is set.
                    throw new System.InvalidOperationException("Unknown shape type.");
            }

            this.DrawingComplete = true;
        }

        public override System.Drawing.Size CalculateMinimumSize(IDrawingContext context, System.Drawing.Size max)
        {
            // The minimum size is 12 by 6: the padding on both sides plus the shape's width, and
            // the shape's height alone.
            return new System.Drawing.Size(2 * this.padding + this.shapeSize, this.shapeSize);
        }

        public override System.Drawing.Size CalculateActualSize(IDrawingContext context, System.Drawing.Size max)
        {
            return max;
        }
    }
}
