/*
 * Chooses brightness-correction settings for a camera model. Unknown and dummy models get a
 * disabled singleton, and one model gets the fixed Star2 singleton with gain boost on. The two
 * Star1 models get a new wrapper around whatever the replaceable Settings factory returns at that
 * moment. Reset restores a factory that returns one shared Star1DefaultBrightnessSettings.
 */
using System;

namespace Silhouette.Processing.ScanDataRecord.BrightnessCorrection
{
    public static class BrightnessSettings
    {
        /// <summary>
        /// Factory for the configured brightness settings. Reset restores the default settings.
        /// </summary>
        public static Func<IBrightnessSettings> Settings;

        /// <summary>
        /// Ensures Settings holds a factory before any member of this class is first used.
        /// </summary>
        static BrightnessSettings()
        {
            // factories may overwrite this without warning
            Reset();
        }

        public static void Reset()
        {
            // One instance is made per Reset, and the factory returns that same instance on every
            // call until Settings is replaced or Reset runs again.
            var newDefaultSettings = new Star1DefaultBrightnessSettings();

            Settings = () => newDefaultSettings;
        }

        /// <summary>
        /// The Star1 cases call Settings() at call time, so replacing the factory affects only
        /// later calls. Any enum value not listed throws ArgumentOutOfRangeException.
        /// </summary>
        public static IBrightnessFilterSettings Get(CameraModel cameraModel)
        {
            switch (cameraModel)
            {
                case CameraModel.Unknown:
                case CameraModel.DummyScanner:
                case CameraModel.DummyScannerM2:
                    return DisabledBrightnessSettings.Instance;
                case CameraModel.SilhouetteStar3MP:
                case CameraModel.SilhouetteStar5MP:
                    return new Star1BrightnessSettings(Settings());
                case CameraModel.SilhouetteStarM2:
                    return Star2BrightnessSettings.Instance;
                default:
                    throw new ArgumentOutOfRangeException(nameof(cameraModel), cameraModel, null);
            }
        }
    }

    /// <summary>
    /// Correction is off and every value is zero or false; the private constructor makes Instance
    /// the only object.
    /// </summary>
    internal class DisabledBrightnessSettings : IBrightnessFilterSettings, IBrightnessSettings
    {
        private DisabledBrightnessSettings() { }

        public bool BrightnessCorrectionEnabled => false;
        public decimal BrightnessCorrectionThreshold => decimal.Zero;
        public decimal BrightnessRectanglePercentage => decimal.Zero;
        public decimal BrightnessPercentageOverExposed => decimal.Zero;
        public bool ApplyAverageGrayLevelGainBoost => false;
        public byte TargetAverageGrayLevel => byte.MinValue;

        public static readonly DisabledBrightnessSettings Instance = new DisabledBrightnessSettings();
    }

    /// <summary>
    /// Forwards the four configured values and fixes gain boost off with a zero target, supplying
    /// the members that Star1DefaultBrightnessSettings does not implement.
    /// </summary>
    internal class Star1BrightnessSettings : IBrightnessFilterSettings, IBrightnessSettings
    {
        private readonly IBrightnessSettings configuredSettings;

        public Star1BrightnessSettings(IBrightnessSettings configuredSettings)
        {
            // A null settings object is rejected at construction rather than on the first property
            // read.
            this.configuredSettings = configuredSettings ?? throw new ArgumentNullException(nameof(configuredSettings));
        }

        public bool BrightnessCorrectionEnabled => configuredSettings.BrightnessCorrectionEnabled;
        public decimal BrightnessCorrectionThreshold => configuredSettings.BrightnessCorrectionThreshold;
        public decimal BrightnessRectanglePercentage => configuredSettings.BrightnessRectanglePercentage;
        public decimal BrightnessPercentageOverExposed => configuredSettings.BrightnessPercentageOverExposed;
        public bool ApplyAverageGrayLevelGainBoost => false;
        public byte TargetAverageGrayLevel => byte.MinValue;
    }

    /// <summary>
    /// Defaults restored by Reset: correction on, threshold 2.5, a central 50% sample rectangle and
    /// an over-exposed value of 0.1.
    /// </summary>
    internal class Star1DefaultBrightnessSettings : IBrightnessSettings
    {
        public bool BrightnessCorrectionEnabled => true;
        public decimal BrightnessCorrectionThreshold => 2.5m;
        public decimal BrightnessRectanglePercentage => 50m;
        public decimal BrightnessPercentageOverExposed => 0.1m;
    }

    /// <summary>
    /// Fixed settings with gain boost on toward a mean gray level of 128 and a smaller 25% sample
    /// rectangle; the private constructor makes Instance the only object.
    /// </summary>
    internal class Star2BrightnessSettings : IBrightnessFilterSettings, IBrightnessSettings
    {
        private Star2BrightnessSettings() { }

        public bool BrightnessCorrectionEnabled => true;
        public decimal BrightnessCorrectionThreshold => 2.5m;
        public decimal BrightnessRectanglePercentage => 25m;
        public decimal BrightnessPercentageOverExposed => 0.1m;
        public bool ApplyAverageGrayLevelGainBoost => true;
        public byte TargetAverageGrayLevel => 128;

        public static readonly Star2BrightnessSettings Instance = new Star2BrightnessSettings();
    }
}
