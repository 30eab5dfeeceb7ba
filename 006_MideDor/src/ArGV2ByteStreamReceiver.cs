using System.Net;
using MideDor.DevCon.EverFocus.Models.EvFocusEan.Video;

public class ArGV2ByteStreamReceiver : MotionStreamBase
{
    public ArGV2ByteStreamReceiver
        (NetworkCredential cred, string httpAddress, int httpPort,
        bool isLongPolling, int timeout, EanStreamType streamType, byte camNumber) : base(cred, httpAddress, httpPort, 1, isLongPolling, timeout, streamType, 0, 0)
    {
        if (_request != null)
        {
            // camNumber is stored only when the base constructor has created a request.
            _request.Sensitivity = camNumber;
        }
    }

    /// <summary>
    /// The steps run in order and stop at the first failure, so the stream is connected only after
    /// registration and a readable camera id.
    /// </summary>
    public override bool ValidateConnection()
    {
        if (!_CgiRegister())
            return false;
        if (!ReadCameraId(LongPoling))
            return false;
        if (!_ConnectToStream())
            return false;
        return true;
    }

    protected override bool ReadCameraId(int longPolling)
    {
        string retXml = _GetWithTimeout("/cgi-bin/cgiStream?video=2&xml=<CMD>00010601</CMD><LIVEV></LIVEV><LIVEA></LIVEA><LIVEEVENT>ON</LIVEEVENT></CMD>");
        cameraId = ConfigParser.ExtractValue(retXml, "CID", new char[] { '>' }, new char[] { '<' });
        // The connection fails when the response has no CID value.
        if (cameraId == null)
            return false;
        return true;
    }
}
