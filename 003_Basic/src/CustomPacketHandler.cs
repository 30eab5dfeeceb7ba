/*
 * Delegate signature for handling a custom transport header with its payload chunk.
 */
using Basic.Data;
using Basic.Parsing.TransportLevel.Custom;

public delegate void CustomPacketHandler(CustomHeaderBase header, ByteDataChunk payload);
