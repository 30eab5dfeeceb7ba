using System;

using Basic.Net;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using Basic.Protocols.RtspRtp;

public class AudioOutStream : AudioInStream
{
  public AudioOutStream(ConnectionParameters conParams)
    : base(conParams)
  {
    
  }

  public override string FetchUid()
  {
    var cookie = Basic.Deprecated.SharedPlace.SharedPlace<Guid, string>.SafeContainer[ConParams.Id];
    return cookie;
  }

  protected override string BuildStartUrl(string cookie)
  {
    return "/cgi-bin/audio?connect=start&protocol=http&mode=out&UID=" + cookie;
  }

  protected override string BuildKeepAliveUrl(string cookie)
  {
    return "/cgi-bin/keep_alive?uid=" + cookie + "&mode=audio&protocol=http&stream=1";
  }

  protected override string BuildStopUrl(string cookie)
  {
    return "/cgi-bin/audio?connect=stop&protocol=http&mode=out&UID=" + cookie;
  }
}
