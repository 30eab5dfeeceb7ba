using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon._2N.IO;

namespace MideDor.DevCon._2N.Models.AccessUnit.IO
{
    /// <summary>The 2N Access Unit's event stream (IpDevicePlugin2): the 2N log stream, whose events are the unit's card events.</summary>
    public class AccessUnitAlarmSubStream : TwoNIpBaseAlarmSubStream
    {
        public AccessUnitAlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }
    }
}
