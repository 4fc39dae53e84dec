using System;
using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.Processing.ImageProcessing;
using Xunit;

namespace Silhouette.DataAccess.Tests
{
    public class DomainObjectTests
    {
        [Fact]
        public void SettingOneEndOfALoadedRulerKeepsTheStoredOtherEnd()
        {
            // The points are stored as bytes through the converter, as a row loaded from the
            // database holds them.
            var row = new Ruler_rowdata { points = Converter.GetBytesFromFloatPointList(new List<PointF> { new PointF(0.25f, 0.5f), new PointF(0.75f, 0.125f) }) };
            var ruler = Ruler.Load(row);

            ruler.Point1 = new PointF(0.5f, 0.5f);

            // Only the first point is replaced; the second is still the one decoded from the row.
            Assert.Equal(new List<PointF> { new PointF(0.5f, 0.5f), new PointF(0.75f, 0.125f) }, ruler.Points);
        }

        [Fact]
        public void DetectedFiducialMadeFromAFiducialKeepsItsOutline()
        {
            // Fiducial has only a non-public default constructor, so Json.NET has to be allowed to
            // use it. The outline mixes whole and fractional numbers.
            var fiducial = JsonConvert.DeserializeObject<Fiducial>("{ 'Outline': [ { 'X': 10.5, 'Y': 20 }, { 'X': 30, 'Y': 40.25 }, { 'X': 50, 'Y': 60 } ] }",
                new JsonSerializerSettings { ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor });

            var detected = DetectedFiducial.CreateNew(Guid.NewGuid(), fiducial);

            Assert.Equal(new List<PointF> { new PointF(10.5f, 20f), new PointF(30f, 40.25f), new PointF(50f, 60f) }, detected.Points);
        }
    }
}
