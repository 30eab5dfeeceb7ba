using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.J2000.Models.Dwv120Ir1Dn.DetectionIO
{
    /// <summary>
    /// The detection stream of the J2000-made types: the protocol of the camera's control TCP port is given nowhere, so
    /// the camera's motion comes over RTSP (the transport the types register) as the metadata track of the types' live
    /// stream, which the built RtspFrameProvider hands to its ONVIF detection helper.
    /// </summary>
    internal class J2000_Dwv120_AlarmSubStream : GarvolixLiveSubStream
    {
        /// <summary>The camera's control TCP port, which the plug-in registers (MacroscopPlugin26.J2000ControlPort); its
        /// value is given nowhere: the J2000 types' control port of PtzCameraControl3 (PtzPort, 5000, chosen).</summary>
        public const int ControlHostPortDefault = PtzCameraControl3.PtzPort;

        public J2000_Dwv120_AlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override NetworkStreamType GetStreamType()
        {
            return NetworkStreamType.MetadataOnly;
        }
    }
}
