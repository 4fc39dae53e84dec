/*
 * Carries one calibration record string, which is null when built with the parameterless
 * constructor.
 */
namespace Silhouette.M2.Models
{
    public class SaveCalibrationRecordCommand
    {
        public SaveCalibrationRecordCommand()
        {
        }

        public SaveCalibrationRecordCommand(string calibrationRecord)
        {
            this.CalibrationRecord = calibrationRecord;
        }

        public string? CalibrationRecord { get; set; }

    }
}
