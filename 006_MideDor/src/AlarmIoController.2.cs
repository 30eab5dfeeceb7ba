/*
 * Reads how many alarm inputs or relay outputs a camera has, and the state of each one, over the
 * Bosch remote control protocol, sending each query as an HTTP request. The constructor picks a
 * pair of protocol commands from the alarm type. UpdatePortCount asks the device for the port
 * count and caches it. GetDigitalPorts then sends one state read per cached port and turns each
 * XML reply into a DigitalPort. UpdatePortCount must run first: the cached count starts at zero,
 * so GetDigitalPorts otherwise returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Basic.Device.Alarm;
using MideDor.DevCon.Bosch.RemoteControlProtocol;
using Gardalor.IpDevices.IO;
using System.Net;
using Gardalor.RealTimeFrameProviding;

class AlarmIoController
{
    private readonly ConnectionParameters _conParams;
    private readonly CameraHttpClient _cgiCommandExecutor;
    private readonly Bosch_RCP_Commands _commandNumberOfAlarms;
    private readonly Bosch_RCP_Commands _commandState;
    private int _numberOfAlarms;

    public AlarmIoController(AlarmType alarmType, ConnectionParameters conParams, CameraHttpClient cgiCommandExecutor)
    {
        _conParams = conParams;
        _cgiCommandExecutor = cgiCommandExecutor;

        switch (alarmType)
        {
            case AlarmType.Input:
                _commandNumberOfAlarms = Bosch_RCP_Commands.CONF_NBR_OF_ALARM_IN;
                _commandState = Bosch_RCP_Commands.CONF_INPUT_PIN_STATE;
                break;
            case AlarmType.Output:
                _commandNumberOfAlarms = Bosch_RCP_Commands.CONF_NBR_OF_ALARM_OUT;
                _commandState = Bosch_RCP_Commands.CONF_RELAY_OUTPUT_STATE;
                break;
            default:
                // Any alarm type other than Input or Output fails here, so a controller is never
                // built without both commands set.
                throw new NotSupportedException(String.Format("Bosch: Неизвестный тип тревоги: {0}", alarmType));
        }
    }

    public void UpdatePortCount()
    {
        _numberOfAlarms = GetNumberOfAlarms();
    }

    public List<DigitalPort> GetDigitalPorts()
    {
        var res = new List<DigitalPort>();

        // Device ports are numbered from 1, so with three ports the requests use numbers 1, 2 and
        // 3.
        for (int i = 1; i <= _numberOfAlarms; i++)
        {
            var webReq = GetAlarmOutputStateCommand(i);
            string xmlStr = _cgiCommandExecutor.GetWebResponse(webReq);
            var xEl = RcpMessageHelper.Parse(xmlStr);

            int digitalPortState = RcpMessageHelper.GetState(xEl);
            // The index comes from the reply's num attribute, not from the loop counter, and is
            // shifted to zero-based: a reply with num 3 gives index 2.
            int index = GetNumber(xEl) - 1;
            res.Add(new DigitalPort(index, digitalPortState));
        }

        return res;
    }

    private int GetNumberOfAlarms()
    {
        // Requests a single DWORD read with number 1, and the state value parsed from the reply is
        // taken as the port count.
        string cmdStr = RcpMessageHelper.GetXmlCommandString(_commandNumberOfAlarms, Bosch_RCP_PayloadType.T_DWORD, Bosch_RCP_Direction.READ, 1);
        var cmd = new PsiaRequest(_conParams, cmdStr);
        var webReq = WebRequestFactory.BuildRequest(cmd);
        string xmlStr = _cgiCommandExecutor.GetWebResponse(webReq);

        var xEl = RcpMessageHelper.Parse(xmlStr);
        return RcpMessageHelper.GetState(xEl);
    }

    /// <summary>
    /// This reads whichever state command the constructor chose, so for an input controller it
    /// reads input pin state despite the method's name.
    /// </summary>
    private WebRequest GetAlarmOutputStateCommand(int num)
    {
        string cmdStr = RcpMessageHelper.GetXmlCommandString(_commandState, Bosch_RCP_PayloadType.F_FLAG, Bosch_RCP_Direction.READ, num);
        var cmd = new PsiaRequest(_conParams, cmdStr);
        var webReq = WebRequestFactory.BuildRequest(cmd);
        return webReq;
    }

    private int GetNumber(XElement xEl)
    {
        // Int32.Parse throws a FormatException if the attribute is not a whole number.
        return Int32.Parse(XmlDocumentWriter.GetAttr(xEl, "num").Value);
    }
}
