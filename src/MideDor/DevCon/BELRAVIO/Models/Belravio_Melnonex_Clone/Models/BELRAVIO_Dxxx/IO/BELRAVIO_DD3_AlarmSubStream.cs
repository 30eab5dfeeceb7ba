using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.BELRAVIO.Models.Belravio_Melnonex_Clone.Models.BELRAVIO_Dxxx.IO
{
    /// <summary>
    /// 006 MelnonexPlugin.cs maps it to the alarm inputs of both its series. The Melnonex inputs stream built
    /// for the Melnonex clones (the alarm CGI of DynacolorAlarmClient).
    /// </summary>
    internal class BELRAVIO_DD3_AlarmSubStream : MideDor.DevCon.AxyCam.Models.Alarm.AxyCamAdSeriesAlarmSubStream
    {
        public BELRAVIO_DD3_AlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }
    }
}
