// The empty namespaces the usings of JvcPlugin.cs name (nothing is declared in them).
namespace Gardalor.Frames.Video.YuvStreaming { }
namespace Basic.BinaryValueConversion { }
namespace Basic.Parsing.TransportLevel.Chunks { }
namespace Basic.Parsing.TransportLevel.Parser.Utils { }
