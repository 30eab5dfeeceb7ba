using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.Melradex.Cameras.Melradex.Models.Melradex_Neyro.IO
{
    /// <summary>
    /// 006 MelradexPlugin.cs maps the Neyro series' inputs to it, its wire given nowhere. The inputs polled as the
    /// vendor's built inputs stream Melradex_AlarmSubStream polls them.
    /// </summary>
    internal class MelradexNeyroIoSubStream : MideDor.DevCon.Melradex.Cameras.Melradex.Models.Melradex_IPM3097Cam.IO.Melradex_AlarmSubStream
    {
        public MelradexNeyroIoSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }
    }
}
