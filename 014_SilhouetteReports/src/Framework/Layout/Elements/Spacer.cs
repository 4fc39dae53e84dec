/*
 * Fills its region with the background colour and marks itself complete on its first draw; it
 * needs no minimum space and accepts any size it is offered.
 */
namespace Silhouette.Reports.Framework.Layout.Elements
{
    using Silhouette.Reports.Framework.Renderer;

    public class Spacer : Element
    {
        public override void Draw(IDrawingContext context)
        {
            context.DrawRectangle(context.Bounds, this.Background, System.Drawing.Color.Empty, 0);
            
            this.DrawingComplete = true;
        }

        public override System.Drawing.Size CalculateActualSize(IDrawingContext context, System.Drawing.Size max)
        {
            return max;
        }

        public override System.Drawing.Size CalculateMinimumSize(IDrawingContext context, System.Drawing.Size max)
        {
            return new System.Drawing.Size(0, 0);
        }
    }
}
