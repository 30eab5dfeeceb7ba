using Basic.Collections;
using Basic.Config;
using Basic.Net;
using Basic.Protocols.RtspRtp;
using Basic.Protocols.RtspRtp.Rtp;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Utils;
using Basic.Utils.Network;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using System.Net.Sockets;
using Basic.Deprecated.SharedPlace;
using Gardalor.Misc.HttpUtility;
using Gardalor.Misc;
using MideDor.DevCon.Panasonic.Models.IO;
using Gardalor.Config;
using Basic.Data;
using Basic.Deprecated;
using Basic.Deprecated.DbObjects.Css;
using Gardalor.Services;
using Gardalor.RealTimeFrameProviding;
using ContBox.Errors;
using Gardalor.Utils;
using MideDor.VideoServiceProviding;

public class H264SessionStream : StreamSessionBase {
  public H264SessionStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : base(conParams) { }
  protected override string BuildKeepAliveUrl(string cookie) { return null; }

  protected override string BuildStartUrl(string cookie) { return null; }

  protected override string BuildStopUrl(string cookie) { return null; }

  protected override string UidRequestPath() {
    return "cgi-bin/getuid?FILE=1&vcodec=h264";
  }
}
