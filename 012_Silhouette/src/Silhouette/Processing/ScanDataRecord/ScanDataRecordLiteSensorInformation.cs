/*
 * Raw readings from the distance sensor taken during a ScanDataRecordLite capture, stored in its
 * JSON and restored through the constructor by parameter name. The record requires this object
 * whenever its sensor status is anything other than NotPresent.
 */
using Newtonsoft.Json;

namespace Silhouette.Processing.ScanDataRecord
{
    public class ScanDataRecordLiteSensorInformation
    {
        /// <summary>
        /// Json.NET pairs JSON values with parameters by name, so the parameter order does not have
        /// to match the JSON. The order of the assignments below has no effect either.
        /// </summary>
        [JsonConstructor]
        public ScanDataRecordLiteSensorInformation(int hardwareTemp, int rssi, int measurementTimeUsec, int rangeDMaxMilliMeter, int signalRateRtnMegaCps, int signalRateRtnMegaCpsFractionalPart, int ambientRateRtnMegaCps, int ambientRateRtnMegaCpsFractionalPart, int effectiveSpadRtnCount, int zoneId, ushort rangeMilliMeter, byte rangeFractionalPart, int rangeStatus)
        {
            HardwareTemp = hardwareTemp;
            Rssi = rssi;
            MeasurementTimeUsec = measurementTimeUsec;
            RangeDMaxMilliMeter = rangeDMaxMilliMeter;
            SignalRateRtnMegaCps = signalRateRtnMegaCps;
            SignalRateRtnMegaCpsFractionalPart = signalRateRtnMegaCpsFractionalPart;
            AmbientRateRtnMegaCps = ambientRateRtnMegaCps;
            AmbientRateRtnMegaCpsFractionalPart = ambientRateRtnMegaCpsFractionalPart;
            EffectiveSpadRtnCount = effectiveSpadRtnCount;
            ZoneId = zoneId;
            RangeFractionalPart = rangeFractionalPart;
            RangeMilliMeter = rangeMilliMeter;
            RangeStatus = rangeStatus;
        }
        
        public int HardwareTemp { get; }

        public int Rssi { get; }

        public int MeasurementTimeUsec { get; }

        public int RangeDMaxMilliMeter { get; }

        public int SignalRateRtnMegaCps { get; }

        /// <summary>
        /// Each rate is kept as an integer part plus a separate fractional part, each in its own
        /// int.
        /// </summary>
        public int SignalRateRtnMegaCpsFractionalPart { get; }

        public int AmbientRateRtnMegaCps { get;}

        public int AmbientRateRtnMegaCpsFractionalPart { get; }

        public int EffectiveSpadRtnCount { get; }

        public int ZoneId { get; }

        /// <summary>
        /// The range is split into whole millimetres as a ushort (0 to 65535) and a fractional part
        /// as a byte (0 to 255).
        /// </summary>
        public ushort RangeMilliMeter { get; }

        public byte RangeFractionalPart { get; }

        public int RangeStatus { get; }
    }
}
