/*
 * Sends the same alarm and auxiliary commands as its base, but the post bodies omit the terminal
 * number. Every terminal in one list therefore gets an identical request. The base still uses the
 * parsed lists to choose which script to call.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using MideDor.DevCon.Panasonic.Models.IO;

internal class PanasonicSimpleAlarmOutputProvider : PanasonicIPro_IPCameraController_Ext_PersistentAlarmIO
{
    public PanasonicSimpleAlarmOutputProvider(ConnectionParameters conParams)
        :base(conParams)
    { }

    protected override string GeneratePostDataForAlarmOut(string alarmOutState, int camAlarmInputId)
    {
        return string.Format("alarm_trm=latch&initial={0}", alarmOutState);
    }

    protected override string GeneratePostDataForPioCtrl(string auxOutState, int camAlarmInputId)
    {
        return string.Format("almtrm={0}", auxOutState);
    }
}
