// The remove result CommandSerializer writes and reads.
using Gardalor;
using Gardalor.Config;
using QuabeTec.DecodingServer.Common.Serializing.Commands;
using QuabeTec.PlatformInvoke;
using Gardalor.IpDevices;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Smallest packet: size prefix followed by a single subscriber id.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct IdPacket : IBinaryStructure
{
    private int _size;
    public readonly Guid SubscriberId;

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

    public IdPacket(Guid subscriberId) : this()
    {
        Size = Marshal.SizeOf<IdPacket>();
        SubscriberId = subscriberId;
    }
}
