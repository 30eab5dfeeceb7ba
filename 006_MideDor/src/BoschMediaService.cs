/*
 * Builds XML-over-HTTP remote-control requests for a camera's alarm relays and inputs, reads the
 * replies, and exposes the relay outputs to the host through an alarm controller. RcpCommandHelper
 * formats each request path and parses the XML reply. AlarmIoController2 uses it first to learn
 * how many alarm instances exist and then to read each instance's state. BoschAlarmOutputs
 * connects that reader to the host and writes relay states directly. RefreshAlarmCount must run
 * before ReadDigitalPorts returns anything; device instances are 1-based while the port indices
 * passed to and from the host are 0-based.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Basic.Data;
using Basic.Protocols.RtspRtp.Rtsp;
using MideDor.DevCon.Bosch.RemoteControlProtocol;


static class RcpCommandHelper {

  /// <summary>
  /// The command is written as four lower-case hex digits and the type and direction enums by their
  /// names; for a command whose value is 26 the path begins "/rcp.xml?command=0x001a&amp;type=".
  /// The instance number defaults to 1.
  /// </summary>
  public static string BuildRcpCommand(Bosch_RCP_Commands command, Bosch_RCP_PayloadType type, Bosch_RCP_Direction direction, int instanceNumber = 1) {
    var url = $"/rcp.xml?command=0x{(int)command:x4}&type={type}&direction={direction}&num={instanceNumber}";
    return url;
  }

  /// <summary>
  /// A payload is appended only when it isn't null; for a value-type T the default is never null,
  /// so an int payload of 0 still adds "&amp;payload=0".
  /// </summary>
  public static string BuildRcpCommand<T>(Bosch_RCP_Commands command, Bosch_RCP_PayloadType type, Bosch_RCP_Direction direction, int instanceNumber = 1, T payload = default) {
    var url = BuildRcpCommand(command, type, direction, instanceNumber);
    if (payload != null)
      url += $"&payload={payload}";
    return url;
  }

  /// <summary>
  /// Parses the text GetElement finds under "result" and "dec" as an int; non-numeric text makes
  /// int.Parse throw.
  /// </summary>
  public static int ParseResultCode(System.Xml.Linq.XElement root) {
    var strResult = root.GetElement("result", "dec").Value;
    return int.Parse(strResult);
  }

  /// <summary>
  /// A null or empty response throws NoNullAllowedException before any parsing; malformed XML makes
  /// XDocument.Parse throw instead.
  /// </summary>
  public static System.Xml.Linq.XElement ParseXmlResponse(String response) {
    if (string.IsNullOrEmpty(response))
      throw new System.Data.NoNullAllowedException("Bosch Alarm: Failed to get alarm data");

    var xDoc = System.Xml.Linq.XDocument.Parse(response);
    var root = xDoc.Root;
    return root;
  }

  public static string GetResultString(System.Xml.Linq.XElement root) {
    var strResult = root.GetElement("result", "str").Value;
    return strResult;
  }
}

#region AlarmIoController2
class AlarmIoController2 {

  readonly Gardalor.RealTimeFrameProviding.ConnectionParameters _conParams;
  readonly CgiCommandExecutor2 _cgiCommandExecutor;
  private readonly Bosch_RCP_Commands _getCountOfAlarmsCommand;
  private readonly Bosch_RCP_Commands _getStateOfAlarmsCommand;

  /// <summary>
  /// Number of alarm instances on the device; it stays 0 until RefreshAlarmCount runs, so reading
  /// ports before that yields an empty list.
  /// </summary>
  int _instanceCount;

  public AlarmIoController2(Basic.Device.Alarm.AlarmType alarmType, Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,
    CgiCommandExecutor2 cgiCommandExecutor) {
    _conParams = conParams;
    _cgiCommandExecutor = cgiCommandExecutor;
    // Picks the count and state commands once per controller; any alarm type other than input or
    // output throws NotSupportedException.
    switch (alarmType)
    {
      case Basic.Device.Alarm.AlarmType.Input:
        _getCountOfAlarmsCommand = Bosch_RCP_Commands.CONF_NBR_OF_ALARM_IN;
        _getStateOfAlarmsCommand = Bosch_RCP_Commands.CONF_INPUT_PIN_STATE;
        break;
      case Basic.Device.Alarm.AlarmType.Output:
        _getCountOfAlarmsCommand = Bosch_RCP_Commands.CONF_NBR_OF_ALARM_OUT;
        _getStateOfAlarmsCommand = Bosch_RCP_Commands.CONF_RELAY_OUTPUT_STATE;
        break;
      default:
        throw new NotSupportedException($"Bosch: Unknown Type of Alarm: {alarmType}");
    }
  }

  public void RefreshAlarmCount() {
    _instanceCount = GetInstanceCountResponse();
  }

  public List<Gardalor.IpDevices.IO.DigitalPort> ReadDigitalPorts() {
    var states = new List<Gardalor.IpDevices.IO.DigitalPort>();
    // Sends one blocking request per instance, from 1 to _instanceCount in turn; a failed or
    // unparsable reply throws and discards the ports already read.
    for (int i = 1; i <= _instanceCount; i++) {
      var webRequestStateOfInstance = GetStatusWebRequest(i);
      var responseStateOfInstance = _cgiCommandExecutor.ExecuteCommand(webRequestStateOfInstance);
      var rootOfInstance = RcpCommandHelper.ParseXmlResponse(responseStateOfInstance);
      var result = RcpCommandHelper.ParseResultCode(rootOfInstance);
      // The reply's num is 1-based, so instance 1 becomes port 0; the parsed result code is stored
      // as that port's state.
      var instanceNumber = GetInstanceNumber(rootOfInstance) - 1;
      states.Add(new Gardalor.IpDevices.IO.DigitalPort(instanceNumber, result));
    }

    return states;
  }


  int GetInstanceCountResponse() {
    var url = RcpCommandHelper.BuildRcpCommand(_getCountOfAlarmsCommand, Bosch_RCP_PayloadType.T_DWORD, Bosch_RCP_Direction.READ);
    var res = new RequestSettings(_conParams, url);
    var request = WebRequestFactory.CreateGetRequest(res);
    var responseResult = _cgiCommandExecutor.ExecuteCommand(request);
    var root = RcpCommandHelper.ParseXmlResponse(responseResult);
    return RcpCommandHelper.ParseResultCode(root);
  }

  WebRequest GetStatusWebRequest(int instanceNumber = 1) {
    var url = RcpCommandHelper.BuildRcpCommand(_getStateOfAlarmsCommand, Bosch_RCP_PayloadType.F_FLAG, Bosch_RCP_Direction.READ, instanceNumber);
    var res = new RequestSettings(_conParams, url);
    var request = WebRequestFactory.CreateGetRequest(res);
    return request;
  }

  int GetInstanceNumber(System.Xml.Linq.XElement root) {
    return int.Parse(root.GetElement("num").Value);
  }
}
#endregion

class BoschAlarmOutputs : AlarmControllerBase {
  readonly AlarmIoController2 _cgiCommandService;
  public BoschAlarmOutputs(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : base(conParams) {
    OutputCapabilities.OutputsStatesRequestSupported = true;
    // Passes the base class's connection parameters and HTTP reader, so reads and writes go
    // through the same executor.
    _cgiCommandService = new AlarmIoController2(Basic.Device.Alarm.AlarmType.Output, ConParams, HttpResponseReader);
  }

  public override void OnRefreshRequested() {
    _cgiCommandService.RefreshAlarmCount();
  }

  public override void SetOutputState(int instanceNumber, int alarmState) {
    // Host port indices are 0-based, so port 0 is written as instance 1; the requested state goes
    // in as the payload of a write request.
    var instanceIdx = instanceNumber + 1;
    var url = RcpCommandHelper.BuildRcpCommand(Bosch_RCP_Commands.CONF_RELAY_OUTPUT_STATE, Bosch_RCP_PayloadType.F_FLAG, Bosch_RCP_Direction.WRITE, instanceIdx) + $"&payload={alarmState}";
    var res = new RequestSettings(ConParams, url);
    var request = WebRequestFactory.CreateGetRequest(res);
    HttpResponseReader.ExecuteCommand(request);
  }

  public override List<Gardalor.IpDevices.IO.DigitalPort> GetOutputsStates() {
    return _cgiCommandService.ReadDigitalPorts();
  }
}
