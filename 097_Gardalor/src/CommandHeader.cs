/*
 * Fixed-layout header for a command message, made of a leading size field followed by the client
 * id, the request id and the command type, packed with no padding so the bytes follow declaration
 * order exactly.
 */
using System;
using System.Runtime.InteropServices;
using QuabeTec.DecodingServer.Common.Serializing.Commands;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
struct CommandHeader : IBinaryStructure
{
    int serializableHeaderSize;
    public int SerializableHeaderSize
    {
        get => serializableHeaderSize;
        set => serializableHeaderSize = value;
    }
    // The size the deserializer reads and resets is this same first field.
    int IBinaryStructure.Size { get => serializableHeaderSize; set => serializableHeaderSize = value; }

    public readonly Guid ClientId;
    public readonly Guid RequestId;
    public readonly CommandType Command;

    public CommandHeader(Guid clientId, Guid requestId, CommandType command)
    {
        // Stores the struct's marshalled size, so the header records how many bytes it occupies.
        SerializableHeaderSize = Marshal.SizeOf(typeof(CommandHeader));
        ClientId = clientId;
        RequestId = requestId;
        Command = command;
    }
}
