/// <summary>
/// Holds one PSIA streaming channel as read from the channel list: its id, RTSP port, RTP transport
/// type and the request path built from the id. The two-argument constructor takes the port first
/// and the id second.
/// </summary>
public class PsiaChannelInfo
{
    private int _rtspPort;
    private string _channelId;
    private string _transportType;
    private string _channelPath;

    public int RtspPort
    {
        get { return _rtspPort; }
        set { _rtspPort = value; }
    }

    public string ChannelId
    {
        get { return _channelId; }
        set { _channelId = value; }
    }

    public string TransportType
    {
        get { return _transportType; }
        set { _transportType = value; }
    }

    public string ChannelPath
    {
        get { return _channelPath; }
        set { _channelPath = value; }
    }

    public PsiaChannelInfo() { }

    public PsiaChannelInfo(int id, string chName)
    {
        RtspPort = id;
        ChannelId = chName;
    }
}
