using System;
using Gardalor.Handshaking.Packets;
using Basic.Collections;
using Basic.Config;
using Basic.Data;
using Basic.Deprecated;
using Basic.Net;
using Basic.Protocols.RtspRtp;
using Basic.Protocols.RtspRtp.Sdp;
using Basic.Utils;
using Basic.Utils.Network;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using System.Net.Sockets;
using Basic.Deprecated.SharedPlace;
using Gardalor.Misc.HttpUtility;
using Gardalor.Misc;
using MideDor.DevCon.Panasonic.Models.IO;
using System.Collections.Generic;
using ContBox.Errors;
using Basic.Protocols.RtspRtp.Sockets;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;

public class IoMonitorStream : IoStreamBase {
  PanasonicIPro_IOHelper ioHelper;

  public IoMonitorStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

  protected override string BuildMonitorPath() {
    return "/cgi-bin/get_io?mode=monitor";
  }

  protected override bool PrepareConnection() {
    var cookieHelper = new SessionCookieProvider(base.ConParams);
    var cookie = cookieHelper.GetCookie();
    ioHelper = new PanasonicIPro_IOHelper(
      this.SetOutValue,
      cookie);
    return base.PrepareConnection();
  }

  protected override void ReleaseResources() {
    if(ioHelper != null) {
      ioHelper.FreeResources();
      ioHelper = null;
    }
    base.ReleaseResources();
  }

  protected override void OnDataReceived(ByteDataChunk dataChunk, string senderIp, Dictionary<string, string> params_) {
    var strDataChunk = System.Text.Encoding.UTF8.GetString(dataChunk.Buffer, dataChunk.BeginOffset, dataChunk.Length);
    if(!string.IsNullOrEmpty(strDataChunk) && strDataChunk.Contains("terminal")) {
      ioHelper.ProcessAlarmInData(strDataChunk);
    }
  }
}
