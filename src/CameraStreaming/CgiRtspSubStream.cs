/*
 * Opens an RTSP sub-stream whose URL path carries a resolution query. OpenStream reads the
 * device's RTSP port over HTTP from a config.cgi parameter list. It then builds the
 * /mpeg4/media.amp path plus the query from BuildResolutionQuery for the main or sub stream, and
 * lets the base provider connect.
 */
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Cgi;

namespace CameraStreaming
{
  #region MJPEG

  internal class CgiRtspSubStream : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
  {
    public CgiRtspSubStream(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters)
    {
    }

    //Подключение
    protected override bool OpenStream(CancellationToken token)
    {
      SetServerAndPort(80);
      //Запрос HTTP порта RTSP потока.
      var httpPort = port;
      // The request goes out on the HTTP port that SetServerAndPort set up, and its result
      // replaces port for the RTSP connection.
      port = CameraHelper.ReadRtspPort(
        $"http://{ipAddress}:{httpPort}{"/config.cgi?action=list&group=Network.RTSP.Port"}",
        Credentials);

      if (subParams.StreamType == Gardalor.StreamTypes.MainStream)
      {
        auxiliaryText = ""
                      + "/mpeg4/media.amp"
                      + BuildResolutionQuery();
      }
      else if (subParams.StreamType == Gardalor.StreamTypes.Sub)
      {
        auxiliaryText = ""
                      + "/mpeg4/media.amp" //видеопоток на субпотоке всегда нулевой
                      + BuildResolutionQuery();
      }

      return base.OpenStream(token);
    }

    /// <summary>
    /// When the camera's own resolution setting is off, the configured resolution is converted by
    /// ResolutionFormatter and sent as a resolution parameter. Otherwise a fixed size is used: a
    /// main stream gives "/mpeg4/media.amp?resolution=1920x1080", and any other stream type gives
    /// ?resolution=640x360.
    /// </summary>
    private string BuildResolutionQuery()
    {
      //#1  ?resolution=<width>x<height>
      //     Change the resolution setting of the connecting channel to the specified width and height, e.g. ?resolution=320x240

      var query = new System.Collections.Specialized.NameValueCollection();

      if (!subParams.IsUsingCamResolutionSetting)
      {
        var resolution = ResolutionFormatter.ToResolutionCode(subParams.VideoResolution);

        query.Add("resolution", resolution);

        return ClientInfo.ToQueryString(query);
      }

      if (subParams.StreamType == Gardalor.StreamTypes.MainStream)
      {
        return "?resolution=1920x1080";
      }

      return "?resolution=640x360";
    }
  }

  #endregion MJPEG
}
