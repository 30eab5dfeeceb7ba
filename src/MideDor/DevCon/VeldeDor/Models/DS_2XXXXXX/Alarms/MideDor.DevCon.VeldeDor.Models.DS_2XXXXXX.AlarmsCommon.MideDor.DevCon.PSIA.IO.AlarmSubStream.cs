/*
 * Alarm substream for ISAPI devices that inherits all behaviour from Psia_AlarmSubStream and
 * changes only ProtocolPrefix to "/ISAPI".
 */
namespace MideDor.DevCon.VeldeDor.Models.DS_2XXXXXX.Alarms
{
    internal class IsapiAlarmSubstream : MideDor.DevCon.PSIA.IO.Psia_AlarmSubStream
    {
        public IsapiAlarmSubstream 
        (
            Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, 
            Gardalor.RealTimeFrameProviding.SubStreamParameters subParams
        ) : base(conParams, subParams)
        {        
        }

        public override string ProtocolPrefix { get { return "/ISAPI"; } }
    }
}
