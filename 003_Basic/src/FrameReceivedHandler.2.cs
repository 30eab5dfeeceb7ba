/// <summary>
/// Callback that takes a custom transport header and its payload chunk.
/// </summary>
public delegate void FrameReceivedHandler(Basic.Parsing.TransportLevel.Custom.CustomHeaderBase header, Basic.Data.ByteDataChunk payload);
