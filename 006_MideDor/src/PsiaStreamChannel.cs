/// <summary>
/// One PSIA streaming channel as PsiaClient (PSIA.cs) reads it from /PSIA/Streaming/channels: its id, its path
/// /PSIA/Streaming/channels/&lt;id&gt;, the video input it refers to, its RTSP port and its RTP transport type.
/// </summary>
public class PsiaStreamChannel
{
    public string Id { get; set; }
    public string Path { get; set; }
    public string RefVideoInputChannelID { get; set; }
    public int Port { get; set; }
    public string ConnectionType { get; set; }
}
