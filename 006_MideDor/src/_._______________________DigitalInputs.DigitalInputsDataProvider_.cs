/*
 * Reads the number and on/off states of a camera's alarm inputs or relay outputs through RCP CGI
 * requests, using the same command executor and connection parameters for every request. The
 * constructor fixes a count command and a per-port state command from the alarm type.
 * InitAlarmStatesRetrieving must run first to fetch the port count; until then the count is 0 and
 * GetOutputsStates returns an empty list. After that, each call sends one request per port and
 * parses the value and port number out of each XML response.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml.Linq;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm;
using MideDor.DevCon.Bosch.RemoteControlProtocol;

internal class Bosch_DigitalInputsDataProviderLowLevel
{
    private readonly ConnectionParameters _conParams;
    private readonly CgiWebClient _commandExecutor;

    /// <summary>
    /// RCP command that reads how many ports of the chosen kind the device has.
    /// </summary>
    private readonly Bosch_RCP_Commands _boschAlarmCommand;
    /// <summary>
    /// RCP command that reads the state of one port, chosen by its number in the request.
    /// </summary>
    private readonly Bosch_RCP_Commands _boschAlarmStateCommand;

    /// <summary>
    /// Port count from the last InitAlarmStatesRetrieving call; it stays 0 until that call, so no
    /// ports are polled.
    /// </summary>
    private int _alarmCount;

    public Bosch_DigitalInputsDataProviderLowLevel(AlarmType alarmType, ConnectionParameters conParams, CgiWebClient cgiCommandExecutor)
    {
        _conParams = conParams;
        _commandExecutor = cgiCommandExecutor;
        // Any alarm type other than input or output throws here, so an instance always holds both
        // commands.
        switch (alarmType)
        {
            case AlarmType.DigitalInput:
                {
                    _boschAlarmCommand = Bosch_RCP_Commands.CONF_NBR_OF_ALARM_IN;
                    _boschAlarmStateCommand = Bosch_RCP_Commands.CONF_INPUT_PIN_STATE;
                } break;
            case AlarmType.DigitalOutput:
                {
                    _boschAlarmCommand = Bosch_RCP_Commands.CONF_NBR_OF_ALARM_OUT;
                    _boschAlarmStateCommand = Bosch_RCP_Commands.CONF_RELAY_OUTPUT_STATE;
                } break;
            default:
                throw new NotSupportedException(string.Format("Bosch: Неизвестный тип тревоги: {0}", alarmType));
        }
    }

    public void InitAlarmStatesRetrieving()
    {
        // One network round trip; calling it again picks up a changed port count.
        _alarmCount = GetAlarmPortsCount();
    }


    /// <summary>
    /// Возвращает состояния цифровых портов камеры.
    /// </summary>
    public List<DigitalPort> GetOutputsStates()
    {
        var result = new List<DigitalPort>();
        // Device ports are numbered from 1, so the loop runs from 1 up to and including the count.
        for (int i = 1; i <= _alarmCount; i++)
        {
            WebRequest request = GetDigitalPortStateRequest(i);
            string sResp = _commandExecutor.DownloadString(request, null, null, null);

            // An empty response throws NoNullAllowedException, which ends the whole poll with no
            // partial list.
            var xResponse = RcpCommandHelper.ParseXElementFromSring(sResp);
            int value = RcpCommandHelper.ParseRcpScValue(xResponse);
            // The port number is taken from the response rather than the loop index and shifted to
            // 0-based, e.g. num 3 becomes port 2.
            int num = GetDigitalPortNum(xResponse) - 1;

            result.Add(new DigitalPort(num, value));
        }

        return result;
    }

    /// <summary>
    /// Определяет количество тревожных портов камеры.
    /// </summary>
    private int GetAlarmPortsCount()
    {
        // The count is read as a DWORD with line number 1.
        string cgiCommand = RcpCommandHelper.CreateRcpString(_boschAlarmCommand, Bosch_RCP_PayloadType.T_DWORD, Bosch_RCP_Direction.READ, 1);
        RequestSettings command = new RequestSettings(_conParams, cgiCommand);
        var request = WebRequestFactory.CreateGetRequest(command);
        string sResp = _commandExecutor.DownloadString(request, null, null, null);
        var xResponse = RcpCommandHelper.ParseXElementFromSring(sResp);
        return RcpCommandHelper.ParseRcpScValue(xResponse);
    }

    /// <summary>
    /// Формирует запрос CGI к камере о состоянии входа/выхода
    /// </summary>
    /// <param name="digitalPortNum">Номер входа</param>
    /// <returns>Запрос CGI к камере о состоянии входа/выхода</returns>
    private WebRequest GetDigitalPortStateRequest(int digitalPortNum)
    {
        string cgiCommand = RcpCommandHelper.CreateRcpString(_boschAlarmStateCommand,
                                                             Bosch_RCP_PayloadType.F_FLAG,
                                                             Bosch_RCP_Direction.READ,
                                                             digitalPortNum);

        var subjectRequestCommand = new RequestSettings(_conParams, cgiCommand);
        return WebRequestFactory.CreateGetRequest(subjectRequestCommand);
    }

    private int GetDigitalPortNum(XElement responseXElement)
    {
        var numStr = XElementSearchTools.GetChildElementsOrThrowException(responseXElement, "num").Value;
        // int.Parse throws if the num element's text is not a whole number.
        return int.Parse(numStr);
    }
}
