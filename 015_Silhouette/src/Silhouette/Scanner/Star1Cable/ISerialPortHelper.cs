namespace Silhouette.Scanner.Star1Cable
{
    using System.Collections.Generic;
    using Galtetec.Scanner;

    public interface ISerialPortHelper
    {
        IReadOnlyList<string> GetPortNames();

        /// <summary>
        /// Opens the named port, using the factory for its data processor.
        /// </summary>
        ICableSerialPort Create(string portName, IScannerSettings settings, IDataProcessorFactory dataProcessorFactory);
    }
}
