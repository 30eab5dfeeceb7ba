// The result header CommandSerializer writes and reads.
using Gardalor;
using Gardalor.Config;
using QuabeTec.DecodingServer.Common.Serializing.Commands;
using QuabeTec.PlatformInvoke;
using Gardalor.IpDevices;
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Packet carrying one command for one subscriber; the enum is marshalled at its underlying size.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct CommandPacket : IBinaryStructure
{
    private int _size;
    public readonly Guid SubscriberId;
    public readonly CommandType Command;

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

    public CommandPacket(Guid subscriberId, CommandType command) : this()
    {
        Size = Marshal.SizeOf<CommandPacket>();
        SubscriberId = subscriberId;
        Command = command;
    }
}
