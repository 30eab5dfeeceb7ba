using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.GNS.Models.GNS_A_Series.Detection
{
    /// <summary>
    /// The GNS A series' detection stream, on the detection port the type registers (GnsPlugin.DetectionPortDescriptor).
    /// No file gives that port's number or wire format, so it is written on RTSP, as the plug-in's B series' alarm
    /// stream (J2000_Dwv120_AlarmSubStream): the camera's RTSP presentation "/" on the detection port (554, chosen),
    /// asked for its metadata track only, whose motion the built RtspFrameProvider hands to its ONVIF detection helper.
    /// </summary>
    internal class GNS_A_Series_DetectionSubStream : RtspFrameProvider
    {
        public const int DetectionPort = 554;

        public GNS_A_Series_DetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override NetworkStreamType GetStreamType()
        {
            return NetworkStreamType.MetadataOnly;
        }

        protected override int GetTcpPort()
        {
            ExternalNetworkPortInfo port;
            if (conParams.ExternalNetworkPortStorage != null && conParams.ExternalNetworkPortStorage.TryGetValue(DetectionPort, out port))
                return port.PortValue;
            return DetectionPort;
        }

        protected override string GetMediaPath()
        {
            return "/";
        }
    }
}
