/*
 * Opens a camera CGI stream for motion events. Open runs the base connection check, then sends a
 * live-stream command with event reporting on and keeps the CID from the reply as the session id,
 * then opens the stream; any failing step makes Open return false.
 */
using System.Net;
using MideDor.DevCon.EverFocus.Models.EvFocusEan.Video;

public class ArGV2ByteStreamReceiver : CgiStreamClient
{
    public ArGV2ByteStreamReceiver
        (NetworkCredential cred, string httpAddress, int httpPort,
        bool isLongPolling, int timeout, EanStreamType streamType, byte camNumber) : base(cred, httpAddress, httpPort, 1, isLongPolling, timeout, streamType, 0, 0)
    {
        // camNumber is stored as the motion channel only when the base has created options;
        // otherwise it is dropped.
        if (options != null)
        {
            options.motionChannel = camNumber;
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

    protected override bool SelectChannel(int longPolling)
    {
        // The channel argument is not read. The session comes from the CID value in the reply, and
        // an empty or missing CID makes Open fail.
        string retXml = SendCommand("/cgi-bin/cgiStream?video=2&xml=<CMD>00010601<LIVEV></LIVEV><LIVEA></LIVEA><LIVEEVENT>ON</LIVEEVENT></CMD>");
        sessionId = ConfigParser.ExtractValue(retXml, "CID", new char[] { '>' }, new char[] { '<' });
        if (string.IsNullOrEmpty(sessionId))
            return false;
        return true;
    }
}
