using Basic.Parsing.TransportLevel.Custom;
using Basic.Data;

/// <summary>
/// Pairs a parsed transport header with the payload bytes that followed it; neither part is checked
/// for null.
/// </summary>
public class HeaderedChunk
{
    public HeaderedChunk(CustomHeaderBase header, ByteDataChunk data)
    {
        Header = header;
        Data = data;
    }

    public CustomHeaderBase Header { get; set; }
    public ByteDataChunk Data { get; set; }
}
