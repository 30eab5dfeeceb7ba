using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.EtroVision.Models.EV1180Series.IO
{
    /// <summary>
    /// EtroVisionPlugin.cs maps it to the EVxxxx/Nxx series' alarm and output-audio streams; no file gives the camera's inputs
    /// wire. The inputs' events of the RTSP metadata track, as the event stream ArchiveSubStream2 reads them.
    /// </summary>
    internal class EtroVision_AlarmSubStream : ArchiveSubStream2
    {
        public EtroVision_AlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }
    }
}
