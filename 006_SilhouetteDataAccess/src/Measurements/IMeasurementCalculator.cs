/*
 * Computes Measurements at two scopes: summaries for an assessment series and one image attribute
 * type, and single image captures. Each scope takes an id, a loaded domain object, or already
 * loaded outlines and rulers, with captures too for the series form. A last variant summarises
 * from an image count and omits area reduction.
 */
using System;
using System.Collections.Generic;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Domain;

namespace Silhouette.DataAccess.Measurements
{
    using Measurements = Silhouette.DataAccess.DataTypes.Measurements;

    public interface IMeasurementCalculator
    {
        Measurements GetSummaryMeasurements(Guid seriesId, Guid imageAttributeTypeId);

        Measurements GetSummaryMeasurements(Series series, Guid imageAttributeTypeId);

        Measurements GetSummaryMeasurements(
            Series series,
            Guid imageAttributeTypeId,
            IReadOnlyList<ImageCapture> imageCaptures,
            IReadOnlyList<Outline> outlines,
            IReadOnlyList<Ruler> rulers);

        Measurements GetImageMeasurements(Guid imageCaptureId);

        Measurements GetImageMeasurements(ImageCapture image);

        Measurements GetImageMeasurements(IReadOnlyList<Outline> outlines, IReadOnlyList<Ruler> rulers);

        /// <summary>
        /// Takes a bare image count rather than a series or captures.
        /// </summary>
        Measurements GetSummaryMeasurementsNoAreaReduction(
            int imageCount,
            IReadOnlyList<Outline> outlines,
            IReadOnlyList<Ruler> rulers);
    }
}
