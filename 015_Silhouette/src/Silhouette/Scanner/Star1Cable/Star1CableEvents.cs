/*
 * Event types for cable and camera notifications, built on the aggregation Event base. Three carry
 * no data, and the rest carry a flag, a port name or a cable version.
 */
using System;
using Silhouette.Common.EventAggregation;

namespace Silhouette.Scanner.Star1Cable;

public sealed class CameraStatusResponse : Event
{
    public bool Enabled { get; }

    public CameraStatusResponse(bool enabled)
    {
        Enabled = enabled;
    }
}

public sealed class CameraUnpluggedCableEvent : Event
{
    
}

public sealed class CameraPluggedInCableEvent : Event
{
    
}

public sealed class TriggerPressedCableEvent : Event
{
    
}

public sealed class HelloResponseEvent : Event
{
    public string PortName { get; }
    
    public uint CableVersion { get; }

    public HelloResponseEvent(string portName, uint cableVersion)
    {
        // HelloResponseEvent rejects a null port name. SerialPortClosed stores whatever name it is
        // given.
        PortName = portName ?? throw new ArgumentNullException(nameof(portName));
        CableVersion = cableVersion;
    }
}

public sealed class SerialPortClosed : Event
{
    public string PortName { get; }
    
    public SerialPortClosed(string portName)
    {
        PortName = portName;
    }
}
