using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.AxyCam.Models.ATN_Series.Detection
{
    /// <summary>
    /// ProtVrsAlarmDVR.cs maps it to the ATN series' event stream; no file gives the camera's detection wire. The series' RTSP
    /// session (RtspAudioStream's path) asked for its metadata track only, whose events the base hands on as its camera motion
    /// detection and inputs settings ask.
    /// </summary>
    internal class AxyCamAtnSeriesDetectionSubStream : RtspAudioStream
    {
        public AxyCamAtnSeriesDetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override NetworkStreamType GetStreamType()
        {
            return NetworkStreamType.MetadataOnly;
        }
    }
}
