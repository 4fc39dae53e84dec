namespace Silhouette.Processing.ScanDataRecord
{
    /// <summary>
    /// An all-lasers Star record captured of the calibration target.
    /// </summary>
    public class SDR_CalibrationAllStar : SDR_AllStar
    {
        public SDR_CalibrationAllStar()
        {
        }
    }
}
