/*
 * Event reporting a packet's number and validity, either copied from an SdrDataPart or given
 * directly.
 */
using System;
using Silhouette.Common.EventAggregation;

namespace Silhouette.Scanner.Star1Cable;

public sealed class SendPacketReceivedEvent : Event
{
    public uint Number { get; }
    
    public bool Valid { get; }
    
    /// <summary>
    /// Number and Valid are read from the part before the body runs.
    /// </summary>
    public SendPacketReceivedEvent(SdrDataPart part): this(part.Number, part.Valid)
    {
        if (part == null)
        {
            throw new ArgumentNullException(nameof(part));
        }
    }

    public SendPacketReceivedEvent(uint number, bool valid)
    {
        Number = number;
        Valid = valid;
    }
}
