namespace Silhouette.Scanner.Star1Cable
{
    public interface IDataProcessorFactory
    {
        /// <summary>
        /// Creates the processor for the named serial port.
        /// </summary>
        IDataProcessor Create(string portName);
    }
}
