// The remove command CommandSerializer writes and reads.
using Gardalor;
using Gardalor.Config;
using QuabeTec.DecodingServer.Common.Serializing.Commands;
using QuabeTec.PlatformInvoke;
using Gardalor.IpDevices;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Packet naming a channel stream and its provider; same packed layout rule, with the size prefix
/// first.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct ChannelStreamPacket : IBinaryStructure
{
    private int _size;
    public readonly ChannelStreamTypes ChannelStreamType;
    public readonly Guid ChannelId;
    public readonly Guid ProviderId;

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

    public ChannelStreamPacket(ChannelStreamTypes channelStreamType, Guid channelId, Guid providerId) : this()
    {
        Size = Marshal.SizeOf<ChannelStreamPacket>();
        ChannelStreamType = channelStreamType;
        ChannelId = channelId;
        ProviderId = providerId;
    }
}
