/*
 * Declares a callback that receives a custom header and its payload data chunk.
 */
using Basic.Data;
using Basic.Parsing.TransportLevel.Custom;

public delegate void PacketHandler(CustomHeaderBase header, ByteDataChunk payload);
