// TransportPattern, the parser hook's return type in another set of the first commit's 006 streams (StreamWithHeader: a
// stream with its header bytes; the D-Link and ACTi readers' ActiPacketReader), is 003's ParserParameters, the same
// class the ChunkParser name is joined to (ChunkParserNames.cs; README).
global using TransportPattern = ParserParameters;
