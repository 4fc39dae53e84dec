namespace Galtetec.Compression.Zip
{
    #region Enumerations

    /// <summary>
    /// An enum that tells whether to use Zip64 extensions when writing a zip archive.
    /// </summary>
    public enum Zip64Option
    {
        /// <summary>
        /// The default behavior.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Same value as Zip64Option.Default.
        /// </summary>
        Never = 0,

        /// <summary>
        /// Use Zip64 extensions when necessary.
        /// </summary>
        AsNecessary = 1,

        /// <summary>
        /// Always use Zip64 extensions when saving zip files.
        /// </summary>
        Always = 2,
    }

    #endregion Enumerations
}
