using System;
using System.Linq;
using Silhouette.Api.Image;
using Silhouette.Api.Image.Dtos;
using Xunit;

namespace Silhouette.Api.Tests
{
    /// <summary>
    /// The rules an image's outlines and rulers must meet before it is measured; every failure is
    /// reported, not only the first.
    /// </summary>
    [Collection(ApiCollection.Name)]
    public class ImageValidatorTests
    {
        private readonly IImageValidator validator;
        private readonly IMeasurementService measurementService;

        /// <summary>
        /// Both services are resolved from the real container, not faked.
        /// </summary>
        public ImageValidatorTests(ApiServer api)
        {
            validator = api.Container.Resolve<IImageValidator>();
            measurementService = api.Container.Resolve<IMeasurementService>();
        }

        [Fact]
        public void Outlines_and_rulers_are_checked_and_every_failure_is_listed()
        {
            var wellFormed = new ImageDto { Outlines = new[] { Outline(3) }, Rulers = new[] { Ruler(2) } };
            var zeroBesideAnother = new ImageDto { Outlines = new[] { Outline(0), Outline(3) } };
            var brokenRulerAndOutline = new ImageDto { Outlines = new[] { Outline(2), Outline(1) }, Rulers = new[] { Ruler(1), Ruler(1) } };

            // There is no stored image behind these DTOs, so even a well-formed one gets this
            // message. It is the only one, so three points and two-ended rulers pass.
            Assert.Equal(new[] { "Image does not exist" }, Messages(wellFormed));
            // An outline with no points counts as a zero measurement and may not sit beside
            // others.
            Assert.Contains("When a zero measurement outline is provided it must be the only one.", Messages(zeroBesideAnother));
            // Messages come in a fixed order: existence, rulers, outlines. Each kind is reported
            // once, however many items fail.
            Assert.Equal(
                new[] { "Image does not exist", "One of the provided rulers is invalid", "One of the provided outlines is invalid" },
                Messages(brokenRulerAndOutline));
        }

        [Fact]
        public void A_missing_outline_is_reported_as_an_invalid_outline()
        {
            // A null entry in the outline list is reported as an invalid outline, not a crash.
            var image = new ImageDto { Outlines = new OutlineDto[] { null } };

            Assert.Equal(new[] { "Image does not exist", "One of the provided outlines is invalid" }, Messages(image));
        }

        [Fact]
        public void A_lone_outline_sent_without_points_is_measured_as_zero()
        {
            // No points at all, alone in the list: measured as zero area and counted a success.
            var outline = new OutlineDto();

            var result = measurementService.MeasureImage(Guid.NewGuid(), new[] { outline }, null);

            Assert.True(result.Success);
            Assert.Equal(0.0, result.Result.Outlines.Single().Area);
        }

        private string[] Messages(ImageDto image)
        {
            return validator.CanCalculateMeasurement(image, null).Select(error => error.Message).ToArray();
        }

        private static OutlineDto Outline(int points)
        {
            // The points (i, 2i) lie on one line, so the validator counts points and ignores
            // shape.
            return new OutlineDto { Points = Enumerable.Range(0, points).Select(i => new IcPoint { X = i, Y = i * 2 }).ToArray() };
        }

        private static RulerDto Ruler(int ends)
        {
            // A ruler made with one end has a start and no end.
            var ruler = new RulerDto { Start = new IcPoint { X = 1, Y = 1 } };
            if (ends == 2)
            {
                ruler.End = new IcPoint { X = 5, Y = 1 };
            }
            return ruler;
        }
    }
}
