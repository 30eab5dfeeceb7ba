/*
 * Reads and sets a camera's alarm outputs through its CGI interface. Reinitialization counts the
 * outputs in the io.cgi view response. Reading states queries eventstatus and passes the text to
 * DigitalPortParser. Setting an output sends an io.cgi control request. Callers use zero-based
 * port indexes, and these are sent one-based. Every request goes through CgiRequestExecutor with
 * the base class's CommandExecutor and ConParams.
 */
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalOutputs;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;

class AlarmOutputsController : AlarmControllerBase
{
  public AlarmOutputsController(ConnectionParameters conParams)
    : base(conParams)
  {
    // Output-state queries are advertised as supported from construction, before any request
    // reaches the device.
    Capabilities.OutputsStatesRequestSupported = true;
  }

  public override void Reinitialization()
  {
    // A null response means the request failed, so the output count is left unchanged and an
    // exception is thrown instead.
    var response = CgiRequestExecutor.ExecuteGetRequest(CommandExecutor, ConParams, "/stw-cgi/io.cgi?msubmenu=alarmoutput&action=view");

    if (response == null)
      throw new DigitalOutputsControllerException("Error requesting alarm outputs parameters.");

    // Each case-insensitive occurrence of "Type=Alarmout" counts as one output. A response with no
    // occurrence gives zero outputs.
    var matches = AlarmOutputTypeRegex.Matches(response);

    // Вне диапазона Int32 быть не может, т.к. длина строки ограничена.
    Capabilities.OutputsCount = matches.Count;
  } // _rbShvLaofyVVA1CeWgxK9pOkPTE

  public override List<DigitalPort> GetOutputsStates()
  {
    const string OutputsStatesRequest = "/stw-cgi/eventstatus.cgi?msubmenu=eventstatus&action=check";

    var response = CgiRequestExecutor.ExecuteGetRequest(CommandExecutor, ConParams, OutputsStatesRequest);
    // A null or empty response gives an empty list, whereas Reinitialization and SetOutput throw
    // on failure.
    if (string.IsNullOrEmpty(response))
      return new List<DigitalPort>();

    return ParseOutputsStates(response);
  } // GetOutputsStates

  public override void SetOutput(int portIndex, int value)
  {
    // Only 1 switches the output on. Any other value, such as 0, 2 or -1, sends Off.
    var stringValue = value == 1 ? "On" : "Off";

    // The device numbers outputs from one, so portIndex 0 becomes AlarmOutput.1.
    // ManualDuration=Always is sent with every state change.
    var request = "/stw-cgi/io.cgi?msubmenu=alarmoutput"
                + string.Format("&action=control&AlarmOutput.{0}.State={1}", portIndex + 1, stringValue)
                + string.Format("&AlarmOutput.{0}.ManualDuration=Always", portIndex + 1);

    var response = CgiRequestExecutor.ExecuteGetRequest(CommandExecutor, ConParams, request);
    // Success requires the body to be exactly "OK", ignoring case. Anything else, including null,
    // throws with the response text in the message.
    if (response == null || !response.Equals("OK", System.StringComparison.InvariantCultureIgnoreCase)) // инвариантность очевидна
      throw new DigitalOutputsControllerException(string.Format("Error when setting the alarm output status: {0}", response));
  } // SetOutputState

  private static List<DigitalPort> ParseOutputsStates(string response)
  {
    var states = DigitalPortParser.ParseDigitalOutputs(response);
    return states;
  } // ParseOutputsStates

  /// <summary>
  /// Only occurrences are counted, and no groups are captured.
  /// </summary>
  private static readonly Regex AlarmOutputTypeRegex =
    new Regex(@"Type=Alarmout", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
} // AlarmOutputsController
