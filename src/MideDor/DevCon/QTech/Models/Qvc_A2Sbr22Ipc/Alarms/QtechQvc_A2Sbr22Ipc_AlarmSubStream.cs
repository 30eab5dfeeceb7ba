using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.QTech.Models.Qvc_A2Sbr22Ipc.Alarms
{
    /// <summary>
    /// 006 QTechPlugin.cs maps it to the QVC-A2SBR22IPC's alarm stream. The camera's motion and input events on the built ONVIF
    /// event stream, the one protocol the type's registration names for it (it is found by ONVIF, through its HTTP port); no
    /// file gives a QTech alarm request of its own.
    /// </summary>
    public class QtechQvc_A2Sbr22Ipc_AlarmSubStream : OnvifLiveStream
    {
        public QtechQvc_A2Sbr22Ipc_AlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }
    }
}
