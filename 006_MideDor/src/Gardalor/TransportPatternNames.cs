// TransportPattern, the parser hook's return type in another set of 006's streams (StreamWithHeader: a stream with its
// header bytes; the D-Link and ACTi readers' ActiPacketReader), is 003's ParserParameters, the same class ChunkParser
// names (ChunkParserNames.cs; README).
global using TransportPattern = ParserParameters;
