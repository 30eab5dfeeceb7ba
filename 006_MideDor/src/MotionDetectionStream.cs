/// <summary>
/// Opens the camera's motion-event stream in three steps, and returns false as soon as one fails.
/// It checks the connection, then requests a session with live events on and empty video and audio
/// selections, keeping the returned CID as the session id. Finally it opens the stream. The
/// constructor sets the client type only when options exist.
/// </summary>
public class MotionDetectionStream : CgiStreamClient
{
    public MotionDetectionStream(System.Net.NetworkCredential Cred, string Addr, int Port, bool UdpNty, int TimeOut, MideDor.DevCon.EverFocus.Models.EvFocusEan.Video.EanStreamType StreamType, byte ClientType)
        : base(Cred, Addr, Port, 1, UdpNty, TimeOut, StreamType, 0, 0)
    {
        if (options != null)
        {
            options.clientType = ClientType;
        }
    }

    public override bool Open()
    {
        if (!CheckConnection())
            return false;
        if (!SelectChannel(channel))
            return false;
        if (!OpenStream())
            return false;
        return true;
    }

    protected override bool SelectChannel(int channel)
    {
        var result = SendCommand("/cgi-bin/cgiStream?video=2&xml=<CMD>00010601<LIVEV></LIVEV><LIVEA></LIVEA><LIVEEVENT>ON</LIVEEVENT></CMD>");
        sessionId = ResponseParser.GetFieldValue(result, "CID", new[] { '>' }, new[] { '<' });
        if (sessionId == null)
            return false;
        return true;
    }
}
