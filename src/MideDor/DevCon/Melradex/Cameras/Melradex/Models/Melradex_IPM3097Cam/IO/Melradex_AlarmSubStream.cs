using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Melradex.Cameras.Melradex.Models.Melradex_IPM3097Cam.IO
{
    /// <summary>
    /// 006 SatekoCameraPlugin.cs maps the Vidatec type's alarm inputs to it, its wire given nowhere. The inputs polled over
    /// HTTP on the built alarm stream base, as the Melnonex clones' stream does.
    /// </summary>
    internal class Melradex_AlarmSubStream : MideDor.DevCon.AxyCam.Models.Alarm.AxyCamAdSeriesAlarmSubStream
    {
        public Melradex_AlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }
    }
}
