using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.Manufacturers.Common
{
    /// <summary>
    /// The TFortis TELEPORT main stream (TFortisPlugin: H.264 over TCP or UDP on NetworkPortCatalog.TcpPort, the RTSP
    /// port): the device's RTSP session on the channel's address and its port (554, the registered port's, when the
    /// address names none). Nothing gives the stream's path, so it plays the device's root path.
    /// </summary>
    public class LiveFrameSubStream : RtspFrameProvider
    {
        public LiveFrameSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override int GetTcpPort()
        {
            return ConnectionParametersExtensions.GetNetworkPortFromAddress(conParams, NetworkPortCatalog.TcpPort.DefaultPortValue);
        }

        protected override string GetMediaPath()
        {
            return "/";
        }
    }
}
