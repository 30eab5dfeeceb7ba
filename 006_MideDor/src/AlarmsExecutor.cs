/*
 * Drives a camera's relay outputs. Writes that switch a single relay are sent directly through the
 * Bosch remote control protocol. State reads go to an AlarmIoController built for outputs, whose
 * port count is refreshed on each Reinitialization.
 */
using System.Collections.Generic;
using Basic.Device.Alarm;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Bosch.RemoteControlProtocol;

class AlarmsExecutor : IoDeviceBase
{
    private readonly AlarmIoController _chAlarmCfg;


    public AlarmsExecutor(ConnectionParameters conParams) : base(conParams)
    {
        _specific.OutputsStatesRequestSupported = true;

        _chAlarmCfg = new AlarmIoController(AlarmType.Output, ConParams, _cmdExecutor);
    }

    public override void Reinitialization()
    {
        _chAlarmCfg.UpdatePortCount();
    }



    public override void SetOutputState(int alarmNum, int enabled)
    {
        // Callers number outputs from zero and the device numbers them from one, so output 0 is
        // sent as number 1.
        int num = alarmNum + 1;

        string xmlStr = RcpMessageHelper.GetXmlCommandString(Bosch_RCP_Commands.CONF_RELAY_OUTPUT_STATE, Bosch_RCP_PayloadType.F_FLAG, Bosch_RCP_Direction.WRITE, num, enabled);

        var cmd = new PsiaRequest(ConParams, xmlStr);
        var webReq = WebRequestFactory.BuildRequest(cmd);
        // The reply is discarded.
        _cmdExecutor.GetWebResponse(webReq);
    }

    public override List<DigitalPort> GetOutputsStates()
    {
        return _chAlarmCfg.GetDigitalPorts();
    }
}
