/*
 * Callback receiving a parsed custom header and its payload chunk.
 */
using Basic.Data;
using Basic.Parsing.TransportLevel.Custom;

public delegate void PacketHandler(CustomHeaderBase header, ByteDataChunk payload);
