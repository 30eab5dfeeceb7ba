using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.TFortis.Models.Teleport.Common.IO;

namespace MideDor.DevCon.TFortis.Models.Teleport.Teleport1.IO
{
    /// <summary>The TELEPORT-1 IO stream (TFortisPlugin): the models' common one.</summary>
    public class TFortisTeleport1AlarmSubStream : TFortisTeleportAlarmSubStream
    {
        public TFortisTeleport1AlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }
    }
}
