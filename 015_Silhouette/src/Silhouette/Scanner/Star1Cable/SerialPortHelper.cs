/*
 * Lists the system's serial port names and opens a port as a CableSerialPort paired with a data
 * processor for that port.
 */
namespace Silhouette.Scanner.Star1Cable
{
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using Galtetec.Scanner;
    using Common.EventAggregation;

    public class SerialPortHelper : ISerialPortHelper
    {
        private readonly IEventAggregator eventAggregator;

        public SerialPortHelper(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
        }

        public IReadOnlyList<string> GetPortNames()
        {
            return SerialPort.GetPortNames();
        }

        public ICableSerialPort Create(string portName, IScannerSettings settings, IDataProcessorFactory dataProcessorFactory)
        {
            if (portName == null)
            {
                throw new ArgumentNullException(nameof(portName));
            }
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            // SerialPort takes the baud rate as an int, so values too large for the cast are
            // rejected first.
            if (settings.BaudRate > int.MaxValue)
            {
                throw new InvalidOperationException($"Invalid baudRate specified {settings.BaudRate}");
            }
            // Uses odd parity, 8 data bits and one stop bit. Open throws if the port cannot be
            // opened, so no data processor is created in that case.
            var serialPort = new SerialPort(portName, (int)settings.BaudRate, Parity.Odd, 8, StopBits.One);
            serialPort.Open();

            var dataProcessor = dataProcessorFactory.Create(portName);
            return new CableSerialPort(eventAggregator, dataProcessor, serialPort);
        }
    }
}
