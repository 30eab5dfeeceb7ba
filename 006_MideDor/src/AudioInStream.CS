using System.Net.Sockets;

using Basic.Net;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Utils.Network;
using Basic.Protocols.RtspRtp;

/// <summary>
/// Класс, обеспечивающий подсоединение к интерком устройствам, использующим режим входного потока (извлечение cookie)
/// </summary>
public class AudioInStream : StreamSessionBase
{
  public AudioInStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
    : base(conParams)
  { }

  protected override string BuildStartUrl(string cookie)
  {
    return "cgi-bin/audio?connect=start&protocol=http&mode=in&UID=" + cookie;
  }

  protected override string UidRequestPath()
  {
    return "cgi-bin/getuid?FILE=1&vcodec=jpeg";
  }

  protected override string BuildKeepAliveUrl(string cookie)
  {
    return "cgi-bin/keep_alive?uid=" + cookie + "&mode=audio&protocol=http&stream=1";
  }

  protected override string BuildStopUrl(string cookie)
  {
    return "cgi-bin/audio?connect=stop&protocol=http&mode=in&UID=" + cookie;
  }
}
