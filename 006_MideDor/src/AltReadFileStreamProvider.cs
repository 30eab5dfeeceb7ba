/*
 * Opens an RTSP stream whose port is first read over HTTP from the device's readfile query page.
 * It then hands off to the base RTSP provider with a fixed media path.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using System.Text;
using System.Threading;
using Gardalor.RealTimeFrameProviding;

public class AltReadFileStreamProvider : RtspFrameProvider
{
  public AltReadFileStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams)
  {
  }

  protected override bool OpenStream(CancellationToken cancellationToken)
  {
    // Port 80 serves only the HTTP query. It is overwritten with the parsed RTSP port before
    // base.OpenStream connects.
    this.SetServerAndPort(80);
    string url = string.Format((IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, "http://{0}:{1}{2}", (object) this.ipAddress, (object) this.port, (object) "/cgi-bin/readfile.cgi?query=RTSP");
    string input = HttpDeviceHelper.GetTextWithOptions(this.credentials, url, false, true, (Encoding) null, "\r\n", false, 15000);
    this.port = RtspUrlParser.ParseRtspPort(input, this.subParams.StreamType);
    this.auxiliaryText = this.GetMediaPath();
    return base.OpenStream(cancellationToken);
  }

  protected override string GetMediaPath()
  {
    return "/livestream";
  }
}
