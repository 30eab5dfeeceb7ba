using Gardalor.RealTimeFrameProviding;
using MideDor.Manufacturers.Common;

namespace MideDor.DevCon.TFortis.Models.Teleport.Common.IO
{
    /// <summary>
    /// The TELEPORT models' IO stream (TFortisPlugin registers it beside the main stream, both H.264 over TCP or UDP):
    /// nothing gives its own request or answer, so it is the device's RTSP session (LiveFrameSubStream), whose
    /// metadata events RtspFrameProvider hands to the channel's detection.
    /// </summary>
    public class TFortisTeleportAlarmSubStream : LiveFrameSubStream
    {
        public TFortisTeleportAlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }
    }
}
