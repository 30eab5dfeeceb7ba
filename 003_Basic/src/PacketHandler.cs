/*
 * Receives one packet as its custom header and its payload bytes.
 */
using Basic.Data;

using Basic.Parsing.TransportLevel.Custom;



public delegate void PacketHandler(Basic.Parsing.TransportLevel.Custom.CustomHeaderBase header, Basic.Data.ByteDataChunk payload);
