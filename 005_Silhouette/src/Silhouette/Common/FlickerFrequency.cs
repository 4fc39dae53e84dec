namespace Silhouette.Common
{
    /// <summary> The frequency to use for flicker elimination </summary>
    public enum FlickerFrequency
    {
        Auto = 0,
        /// <summary>
        /// The value is the flicker rate, twice the mains frequency: 50 Hz mains gives 100, as the
        /// Hz_100 alias shows.
        /// </summary>
        FiftyHertz = 100,
        SixtyHertz = 120,

        // Other names the callers use for these frequencies.
        Hz_100 = FiftyHertz,
        Hz_120 = SixtyHertz
    }
}
