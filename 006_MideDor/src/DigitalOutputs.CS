using System;
using Gardalor.RealTimeFrameProviding;
using Basic.Collections;
using Basic.Config;
using Basic.Utils;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using MideDor.DevCon.Panasonic.Models.IO.Helpers;

public class DigitalOutputs : DigitalOutputsBase {

  static readonly HttpResponseReader CapabilityContext = new HttpResponseReader(false);

  readonly List<int> alarmOutputIndexes = new List<int>();

  public DigitalOutputs(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : base(conParams) {
  }

  public override void LoadCapabilities() {
    DeviceCapabilities2.ImpulseModeSupports = false;
    alarmOutputIndexes.Clear();
    const string getCapabilityPath = "/cgi-bin/get_capability";
    var bodyString = CgiRequestExecutor.ExecuteGetRequest(CapabilityContext, ConParams, getCapabilityPath);
    var matches = Regex.Matches(
      bodyString,
      @"(?-s)video_server.peripheral.io.trm(?<alarmOutputIndex>\d+)=.*alm_out.*",
      RegexOptions.IgnoreCase);
    foreach(Match match in matches) {
      alarmOutputIndexes.Add(NumberParser.ParseInt(match.Groups["alarmOutputIndex"].Value, 0));
    }
  }

  public override void SetAlarmOutput(int outNum, int state) {
    var convertedOutNum = ConvertOutNum(outNum);
    if(!alarmOutputIndexes.Contains(convertedOutNum)) return;
    var requestPath = "/cgi-bin/alarm_out";
    var stateValue = GetStateValue(state);
    var requestBody = $"alarm_out={convertedOutNum}&alarm_trm=latch&initial={stateValue}";
    CgiRequestExecutor.ExecutePostRequest(HttpCgiClient, ConParams, requestPath, requestBody);
  }

  int ConvertOutNum(int outNum) {
    return outNum + 1;
  }

  string GetStateValue(int state) {
    if(state == 1) return "open";
    else return "close";
  }

}
