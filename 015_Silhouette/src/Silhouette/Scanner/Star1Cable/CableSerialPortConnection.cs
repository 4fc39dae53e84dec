/*
 * Tracks one named serial port from NotConnected to Connected or Error. TryConnect hands the name
 * to a caller-supplied factory. On success it keeps the returned port; if the factory throws, it
 * logs the message and records Error. Dispose releases the stored port.
 */
using System;
using log4net;

namespace Silhouette.Scanner.Star1Cable;

public sealed class CableSerialPortConnection : IDisposable
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(CableSerialPortConnection));

    private readonly string portName;
    private Star1SerialState state;

    public string PortName => portName;
    public ICableSerialPort CableSerialPort { get; private set; }

    public Star1SerialState State => state;

    public int HelloAttempts { get; set; }

    public CableSerialPortConnection(string portName)
    {
        this.portName = portName ?? throw new ArgumentNullException(nameof(portName));
        this.state = Star1SerialState.NotConnected;
    }

    /// <summary>
    /// Exceptions from the factory are caught, so failure shows only in the false result and State.
    /// A later attempt calls the factory again with the same name.
    /// </summary>
    public bool TryConnect(Func<string, ICableSerialPort> connectToSerialPort)
    {
        if (connectToSerialPort == null)
        {
            throw new ArgumentNullException(nameof(connectToSerialPort));
        }
        
        try
        {
            CableSerialPort = connectToSerialPort(PortName);
            Log.DebugFormat("Connected to port {0}", portName);
            state = Star1SerialState.Connected;
            return true;
        }
        catch (Exception e)
        {
            Log.DebugFormat("{1} Connection Error: {0}", e.Message, portName);
            state = Star1SerialState.Error;
            return false;
        }
    }

    public void Dispose()
    {
        // The null-conditional call skips disposal when no port was ever stored, as after a failed
        // first attempt.
        CableSerialPort?.DisposeAsync();
    }
}
