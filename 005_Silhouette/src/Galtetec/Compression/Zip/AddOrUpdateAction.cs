namespace Galtetec.Compression.Zip
{
    /// <summary>
    /// Whether an entry may only be added, or added or updated.
    /// </summary>
    internal enum AddOrUpdateAction
    {
        /// <summary>
        /// AddOnly is the zero value, so a field of this type that was never set means "add only".
        /// </summary>
        AddOnly = 0,
        AddOrUpdate = 1,
    }
}
