/*
 * Opens an HTTP MJPEG stream by setting the host, the port (80 by default), the resource path and
 * the full URL, then hands off to the base class open.
 */
using Gardalor;
using Timings;
using MjpegSubStreamBase = MjpegSubStreamBase6;

/// <summary>
/// Поток MJPEG по HTTP.
/// </summary>
public class MjpegHttpSubStream : MjpegSubStreamBase
{
  #region Конструктор

  public MjpegHttpSubStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
  {
  }

  protected override bool OpenStream(System.Threading.CancellationToken token)
  {
    base.SetServerAndPort(80);

    this.Path2 = "/mjpg/video.mjpg";

    // This URL is composed from host, port and Path2, so it must follow the two steps above.
    this.ContentBase = $"http://{this.host}:{this.port}{this.Path2}";

    return base.OpenStream(token);
  }

  #endregion Конструктор
}
