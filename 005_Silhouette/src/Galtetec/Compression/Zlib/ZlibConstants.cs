namespace Galtetec.Compression.Zlib
{
    /// <summary>
    /// The compression level to be used when using a DeflateStream or ZlibStream with CompressionMode.Compress.
    /// </summary>
    public enum CompressionLevel
    {
        /// <summary>
        /// None means that the data will be simply stored, with no change at all.
        /// </summary>
        NONE = 0,
        /// <summary> 
        /// Same as None. 
        /// </summary>
        LEVEL0_NONE = 0,
        /// <summary>
        /// The fastest but least effective compression.
        /// </summary>
        BEST_SPEED = 1,
        /// <summary> 
        /// A synonym for BEST_SPEED.
        /// </summary>
        LEVEL1_BEST_SPEED = 1,

        /// <summary>
        /// A little slower, but better, than level 1.
        /// </summary>
        LEVEL2 = 2,

        /// <summary>
        /// A little slower, but better, than level 2.
        /// </summary>
        LEVEL3 = 3,

        /// <summary>
        /// A little slower, but better, than level 3.
        /// </summary>
        LEVEL4 = 4,

        /// <summary>
        /// A little slower than level 4, but with better compression.
        /// </summary>
        LEVEL5 = 5,

        /// <summary>
        /// The default compression level, with a good balance of speed and compression efficiency.
        /// </summary>
        DEFAULT = 6,
        /// <summary>
        ///  A synonym for DEFAULT.
        /// </summary>
        LEVEL6_DEFAULT = 6,

        /// <summary>
        /// Pretty good compression!
        /// </summary>
        LEVEL7 = 7,

        /// <summary>
        /// Better compression than Level7!
        /// </summary>
        LEVEL8 = 8,

        /// <summary>
        /// The "best" compression, where best means greatest reduction in size of the input data stream.
        /// This is also the slowest compression.
        /// </summary>
        BEST_COMPRESSION = 9,

        /// <summary> 
        /// A synonym for BEST_COMPRESSION.
        /// </summary>
        LEVEL9_BEST_COMPRESSION = 9,
    }


    /// <summary>
    /// Whether a stream compresses or decompresses.
    /// </summary>
    public enum CompressionMode
    {
        /// <summary>
        /// Requests a compress operation.
        /// </summary>
        Compress,

        /// <summary>
        /// Requests a decompress operation.
        /// </summary>
        Decompress,
    }


    /// <summary>
    /// Constants used by the zlib implementation.
    /// </summary>
    public static class ZlibConstants
    {
        /// <summary>
        /// Flush modes follow zlib's numbering; each call passes one of them. Z_FINISH ends the
        /// stream, so no more input may follow it.
        /// </summary>
        public const int Z_NO_FLUSH      = 0;

        public const int Z_PARTIAL_FLUSH = 1;

        public const int Z_SYNC_FLUSH    = 2;

        public const int Z_FULL_FLUSH    = 3;

        public const int Z_FINISH        = 4;


        /// <summary>
        /// The window size is two to the power of these bits: 15 gives a window of 32768 bytes, the
        /// largest deflate allows.
        /// </summary>
        public const int WINDOW_BITS_MAX = 15;
        public const int WINDOW_BITS_DEFAULT = 15;

        /// <summary>
        /// Result codes follow zlib: zero and positive values are not errors, negative values are.
        /// Z_STREAM_END means the whole stream has been processed. Z_BUF_ERROR means no progress
        /// could be made with the buffers given, and the call may be repeated with more input or
        /// output space.
        /// </summary>
        public const int Z_OK            = 0;
        public const int Z_STREAM_END    = 1;
        public const int Z_NEED_DICT     = 2;
        public const int Z_STREAM_ERROR  = -2;
        public const int Z_DATA_ERROR    = -3;
        public const int Z_BUF_ERROR     = -5;

    }
    
    /// <summary>
    /// This enum describes how the deflate algorithm goes about compressing the data.
    /// </summary>
    /// <seealso cref="Galtetec.Compression.Zlib.CompressionLevel"/>
    public enum CompressionStrategy
    {
        /// <summary>
        /// The default strategy is probably the best for normal data.
        /// </summary>
        DEFAULT,
        /// <summary>
        /// The Filtered strategy is intended to be used for data produced by a filter (or predictor).
        /// Filtered data consists mostly of small values with a somewhat random distribution.
        /// This strategy "blurs" the distribution of values, resulting in better compression for
        /// such a set of data.
        /// </summary>
        FILTERED,
        /// <summary>
        /// The HuffmanOnly strategy enforces the dynamic Huffman compression, but does no string matching.
        /// </summary>
        HUFFMAN_ONLY,
    }
}
