// ChunkParser, the parser hook's return type in 006's streams, is 003's ParserParameters (the stream and the settings a
// transport parser is made on); BorderPatternMatcher, the parameters made there of a stream, a first and a last byte
// pattern and the IncomingBorder, is 003's PatternParser3 (the same four constructor arguments), which the built
// PatternParser2 reads (README).
global using ChunkParser = ParserParameters;
global using BorderPatternMatcher = PatternParser3;
