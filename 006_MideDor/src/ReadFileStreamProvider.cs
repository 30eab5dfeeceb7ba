/*
 * Reads the device's RTSP port from the readfile query page over HTTP on port 80. It stores that
 * port and the fixed "/livestream" path, then lets the base RTSP provider open the stream.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using System.Xml.Schema;
using System.Xml.Serialization;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Logging;

public class ReadFileStreamProvider : RtspFrameProvider
{
  public ReadFileStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams)
  {
  }

  protected override bool OpenStream(CancellationToken cancellationToken)
  {
    this.SetPort(80);
    string url = string.Format((IFormatProvider) InvariantCulture.Instance, "http://{0}:{1}{2}", (object) this.ipAddress, (object) this.port, (object) "/cgi-bin/readfile.cgi?query=RTSP");
    // The parser falls back to 554 for the main stream and 555 otherwise when this text is empty
    // or lacks the port variable. A failed read therefore still yields a usable port.
    string input = HttpHelper.ReadResponseText(this.credentials, url, false, true, (Encoding) null, "\r\n", false, 15000);
    this.port = RtspUrlParser.ParseRtspPort(input, this.subParams.StreamType);
    this.auxiliaryText = this.GetMediaPath();
    return base.OpenStream(cancellationToken);
  }

  protected override string GetMediaPath()
  {
    return "/livestream";
  }
}
