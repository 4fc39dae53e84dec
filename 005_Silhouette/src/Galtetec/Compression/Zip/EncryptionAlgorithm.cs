namespace Galtetec.Compression.Zip
{
	#region EncryptionAlgorithm
	
    /// <summary>
    /// The encryption algorithm to be used for encrypting ZipEntries.
    /// </summary>
    /// <remarks>
    /// There are two influences for the choice of classes in this enum.  One,
    /// is to allow this library to evolve to be compatible with future versions of
    /// zip tools.  The other is to allow the application that uses this
    /// library to specify the exact encryption to be used.
    /// </remarks>

    public enum EncryptionAlgorithm : int
    {
        /// <summary>
        /// No encryption at all.
        /// </summary>
        None = 0,


        /// <summary>
        /// Traditional or Classic pkzip encryption, also known as "Zip 2.0 encryption".
        /// This is not considered to be a secure algorithm. 
        /// </summary>
        PkzipWeak = 1,
    }
    #endregion
}
