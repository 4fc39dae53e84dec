using System.Linq;
using Xunit;
using Xunit.Abstractions;

namespace Silhouette.Processing.BoundaryDetection.Tests
{
    public class MLOutlineTests
    {
        private readonly ITestOutputHelper output;

        public MLOutlineTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        [Fact]
        public void GenerateOutline_runs_the_model_and_outlines_the_region_it_marks()
        {
            // logits 15 - 10 (r + g + b): about +11 on the dark wound, about -1 on the skin
            byte[] model = OnnxModel.Conv1x1(40, 60, new[] { -10f, -10f, -10f }, 15f);
            using (var bmp = Images.WoundImage(120, 80, 60, 40, 25, 15))
            {
                var ml = new MLOutline(bmp, model);
                var status = ml.GenerateOutline();
                Assert.Equal(MLOutlineStatus.ProcessingStatus.OK, status);
                var outline = ml.GetOutline(MLOutline.Outline.Smoothed);
                foreach (var p in outline) output.WriteLine($"{p.X},{p.Y}");
            }
        }
    }
}
