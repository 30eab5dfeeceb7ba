using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.TFortis.Models.Teleport.Common.IO;

namespace MideDor.DevCon.TFortis.Models.Teleport.Teleport2.IO
{
    /// <summary>The TELEPORT-2 IO stream (TFortisPlugin): the models' common one.</summary>
    public class TFortisTeleport2AlarmSubStream : TFortisTeleportAlarmSubStream
    {
        public TFortisTeleport2AlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }
    }
}
