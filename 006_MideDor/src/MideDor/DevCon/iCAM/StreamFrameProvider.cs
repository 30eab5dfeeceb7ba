using System.Threading;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.iCAM
{
    /// <summary>
    /// The iCAM cameras' video (006 IcamDevicePlugin.cs registers it for its MJPEG-over-HTTP format, main and sub
    /// streams): JPEG pictures cut from the camera's HTTP picture stream. The path is given nowhere; "/mjpeg" is the
    /// plainest the format implies. Port 80 when the address gives none.
    /// </summary>
    public class StreamFrameProvider : MjpegSubStreamBase6
    {
        public StreamFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
        {
        }

        protected override bool OpenStream(CancellationToken token)
        {
            base.SetServerAndPort(80);
            this.Path2 = "/mjpeg";
            this.ContentBase = $"http://{this.host}:{this.port}{this.Path2}";
            return base.OpenStream(token);
        }
    }
}
