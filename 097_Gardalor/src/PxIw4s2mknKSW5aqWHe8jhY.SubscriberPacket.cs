// The attach result CommandSerializer writes and reads.
using Gardalor;
using Gardalor.Config;
using QuabeTec.DecodingServer.Common.Serializing.Commands;
using QuabeTec.PlatformInvoke;
using Gardalor.IpDevices;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Packet linking a subscriber to a source; Flags is sent as a raw 32-bit value with no meaning
/// applied here.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct SubscriberPacket : IBinaryStructure
{
    private int _size;
    public readonly Guid SourceId;
    public readonly Guid SubscriberId;
    public readonly Int32 Flags;

    public int Size
    {
        get
        {
            return _size;
        }
        set
        {
            _size = value;
        }
    }

    public SubscriberPacket(Guid sourceId, Guid subscriberId, int flags) : this()
    {
        Size = Marshal.SizeOf<SubscriberPacket>();
        SourceId = sourceId;
        SubscriberId = subscriberId;
        Flags = flags;
    }
}
