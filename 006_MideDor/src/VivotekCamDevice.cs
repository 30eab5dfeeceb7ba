/*
 * Controls a device's digital outputs through HTTP CGI requests built from the connection
 * parameters. SetOutput sends a setdo request carrying the output number and state in its query
 * string. GetOutputsStates sends getdo and turns each "doN=V" pair in the response text into a
 * DigitalPort.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;


public class VivotekCamDevice : DigitalOutputsControllerBase {
  readonly CgiWebClient _httpSender = new CgiWebClient(false);
  public VivotekCamDevice(ConnectionParameters conParams) : base(conParams) {
    Capabilities.OutputsStatesRequestSupported = true;
  }

  public override void SetOutput (int number, int state) {
    // For example, number 2 and state 1 give "/cgi-bin/dido/setdo.cgi?do2=1"; the response string
    // is not used afterwards.
    RequestSettings req = new RequestSettings (ConParams, string.Format ("/cgi-bin/dido/setdo.cgi?do{0}={1}", number, state));
    WebRequest _ = WebRequestFactory.CreateWebRequest (req);
    String responseString = _httpSender._T8wNtysPVrpaHjYNN8cvKh6bMs (_, null, null, null);
  }

  public override List<DigitalPort> GetOutputsStates() {
    List<DigitalPort> outputStates = new List<DigitalPort>();
    RequestSettings req = new RequestSettings (ConParams, "/cgi-bin/dido/getdo.cgi");
    WebRequest request = WebRequestFactory.CreateWebRequest (req);
    string responseString = _httpSender._T8wNtysPVrpaHjYNN8cvKh6bMs (request, null, null, null);
    
    
    // Whitespace is allowed around '=', so "do1 = 0" yields port 1 with value 0; a response with
    // no such pairs gives an empty list.
    MatchCollection _ = Regex.Matches(responseString, @"do(?<doNumber>\d+)\s*=\s*(?<doValue>\d+)");
    foreach (Match match in _)
    {
      int val = Basic.ConvertHelper.StringToInt (match.Groups["doValue"].Value, 0);
      int num = Basic.ConvertHelper.StringToInt(match.Groups["doNumber"].Value, 0);
      outputStates.Add(new DigitalPort(num, val));
    }

    return outputStates;
  }
}
