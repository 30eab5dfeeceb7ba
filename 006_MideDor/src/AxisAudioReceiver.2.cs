/*
 * Points the base HTTP stream reader at the camera's multipart audio receive path. It calls
 * SetServerAndPort with 80, builds ContentBase from host, port and path, and then lets the base
 * class open the stream.
 */
using System.IO;
using Basic.Parsing.TransportLevel.Pattern;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

public class AxisAudioReceiver : AxisAudioStreamReaderBase
{
    public AxisAudioReceiver(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(System.Threading.CancellationToken token)
    {
        base.SetServerAndPort(80);
        this.Path2 = "/axis-cgi/audio/receive.cgi?httptype=multipart";
        base.ContentBase =
            string.Format("http://{0}:{1}{2}", this.host, port, this.Path2);
        return base.OpenStream(token);
    }
}
