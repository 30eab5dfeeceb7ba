using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;


public class VivotekCamDevice : DigitalOutputsBase {
  readonly HttpRequestSender _httpSender = new HttpRequestSender(false);
  public VivotekCamDevice(ConnectionParameters conParams) : base(conParams) {
    DeviceCapabilities2.OutputsStatesRequestSupported = true;
  }

  /// <summary>
  /// Sends setdo.cgi with do{number}={state}; the response is read but not checked.
  /// </summary>
  public override void SetOutputState (int number, int state) {
    CgiRequest2 req = new CgiRequest2 (ConParams, string.Format ("/cgi-bin/dido/setdo.cgi?do{0}={1}", number, state));
    WebRequest _ = WebRequestFactory.CreateWebRequest (req);
    String responseString = _httpSender._T8wNtysPVrpaHjYNN8cvKh6bMs (_, null, null, null);
  }

  /// <summary>
  /// Parses "doN=V" pairs from getdo.cgi; a value IntParser cannot read becomes 0, and a reply with
  /// no pairs gives an empty list.
  /// </summary>
  public override List<DigitalPort> GetOutputsStates() {
    List<DigitalPort> outputStates = new List<DigitalPort>();
    CgiRequest2 req = new CgiRequest2 (ConParams, "/cgi-bin/dido/getdo.cgi");
    WebRequest request = WebRequestFactory.CreateWebRequest (req);
    string responseString = _httpSender._T8wNtysPVrpaHjYNN8cvKh6bMs (request, null, null, null);
    
    
    MatchCollection _ = Regex.Matches(responseString, @"do(?<doNumber>\d+)\s*=\s*(?<doValue>\d+)");
    foreach (Match match in _)
    {
      int val = IntParser.ParseInt (match.Groups["doValue"].Value, 0);
      int num = IntParser.ParseInt(match.Groups["doNumber"].Value, 0);
      outputStates.Add(new DigitalPort(num, val));
    }

    return outputStates;
  }
}
