/*
 * Subclasses CalibrationRecord_Star, adding only a parameterless constructor.
 */
using Galtetec.Geometry;

namespace Silhouette.Processing.Calibration
{
    public class CalibrationRecord_3Laser : CalibrationRecord_Star
    {
        public CalibrationRecord_3Laser() : base()
        {

        }
    }
}
