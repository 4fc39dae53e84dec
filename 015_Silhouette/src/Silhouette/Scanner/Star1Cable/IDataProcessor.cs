namespace Silhouette.Scanner.Star1Cable
{
    public interface IDataProcessor
    {
        /// <summary>
        /// length gives how many bytes of data to process.
        /// </summary>
        void BytesReceived(byte[] data, uint length);
    }
}
