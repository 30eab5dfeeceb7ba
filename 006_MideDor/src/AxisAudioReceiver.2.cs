using System.IO;
using Basic.Caches;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Tasks;
using Basic.TimeDevices;
using Basic.WindowsExtentions;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

public class AxisAudioReceiver : AxisAudioStreamReaderBase
{
    public AxisAudioReceiver(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Port 80 is set as the default before ContentBase is built. ContentBase must hold the full
    /// URL, including Path.
    /// </summary>
    protected override bool OpenStream()
    {
        base.SetDefaultPort(80);
        this.Path = "/axis-cgi/audio/receive.cgi?httptype=multipart";
        base.ContentBase =
            string.Format("http://{0}:{1}{2}", this.Host, Port, this.Path);
        return base.OpenStream();
    }
}
