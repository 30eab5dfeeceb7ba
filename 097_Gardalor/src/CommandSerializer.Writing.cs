using System;
using System.Runtime.InteropServices;
using CommandType = QuabeTec.DecodingServer.Common.Serializing.Commands.CommandType;

/// <summary>
/// The writing half of the serializer: a command is its CommandHeader followed by its packet, a result its
/// CommandPacket followed by its packet, each structure as its bytes.
/// </summary>
internal partial class CommandSerializer
{
    private static byte[] Serialize(DecodingSession command)
    {
        return ToBytes(new CommandHeader(command.ClientId, command.Id, CommandType.Attach), new StartDecodingPacket(command.Channel));
    }

    private static byte[] Serialize(ChannelStreamDescriptor command)
    {
        return ToBytes(new CommandHeader(command.ClientId, command.Id, CommandType.Remove), new ChannelStreamPacket(command.StreamType, command.ChannelId, command.SubscriberId));
    }

    private static byte[] Serialize(ClientSession command)
    {
        return ToBytes(new CommandHeader(command.ClientId, command.Id, CommandType.KeepAlive));
    }

    private static byte[] Serialize(KeepAliveItem result)
    {
        return ToBytes(new CommandPacket(result.Id, CommandType.KeepAlive));
    }

    private static byte[] Serialize(GroupedItem result)
    {
        return ToBytes(new CommandPacket(result.Id, CommandType.Remove), new IdPacket(result.GroupId));
    }

    private static byte[] Serialize(ParentedItem result)
    {
        return ToBytes(new CommandPacket(result.Id, CommandType.Attach), new SubscriberPacket(result.ParentId, result.LinkedId, result.Order));
    }

    private static byte[] ToBytes(params object[] structures)
    {
        var size = 0;
        foreach (var structure in structures)
            size += Marshal.SizeOf(structure);
        var bytes = new byte[size];
        var ptr = Marshal.AllocHGlobal(size);
        try
        {
            var offset = 0;
            foreach (var structure in structures)
            {
                Marshal.StructureToPtr(structure, ptr + offset, false);
                offset += Marshal.SizeOf(structure);
            }
            Marshal.Copy(ptr, bytes, 0, size);
        }
        finally
        {
            Marshal.FreeHGlobal(ptr);
        }
        return bytes;
    }
}
