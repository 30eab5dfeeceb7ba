/*
 * Builds the query path for a camera's live video stream and reads the RTSP port and picture size
 * from the camera through digest-authenticated HTTP GET requests. CreateMediaPath sets a base path
 * by format, then adds a panoramic area number for H264, a full or half resolution flag, and a
 * crop area from GetResolutionArea. It then adds optional fps and quality or qp values, a random
 * session number for H264, and a microphone flag. GetResolutionArea relies on GetSensorResolution,
 * which may call GetParameter up to four times and falls back to 640x480 when it fails. Each path
 * build therefore makes network requests.
 */
using System;
using System.Text.RegularExpressions;
using Basic.Exceptions;
using Basic.Utils.Cgi;
// The camera's answers are read by the built CgiWebClient (no exception on a failed request, as constructed), the level
// scaled by RangeMapper.
using HttpRequestSender = CgiWebClient;
using ValueClamper = RangeMapper;

public class MediaPathBuilder
{
  private const int DefaultWidth = 640;
  private const int DefaultHeight = 480;

  /// <summary>
  /// CompressionLevel is scaled from 0..10 onto this range for H264 and onto the quality range
  /// below for MJPEG.
  /// </summary>
  private const int MinQp = 16;
  private const int MaxQp = 37;

  private const int MinQuality = 1;
  private const int MaxQuality = 20;

  private readonly Gardalor.RealTimeFrameProviding.ConnectionParameters _conParams;
  /// <summary>
  /// Per the alias comment, this client does not throw on a failed request, so callers check for an
  /// empty reply instead.
  /// </summary>
  private readonly HttpRequestSender _requestSender = new HttpRequestSender(false);

  public MediaPathBuilder(Gardalor.RealTimeFrameProviding.ConnectionParameters
                          connectionParameters) { _conParams = connectionParameters; }

  /// <summary>
  /// An empty or null reply is logged and gives 554. Otherwise the look-behind takes the digits
  /// after "rtspport=", so "rtspport=8554" yields "8554". When nothing matches, Value is empty and
  /// StringToInt receives 554 as its fallback argument.
  /// </summary>
  public int GetRtspPort()
  {
    CgiRequest2 request = new CgiRequest2(_conParams, "/get?rtspport");
    request.SetAuthenticationType(WebRequestAuthenticationType.Digest);
    CgiRequest2 url = request;
    var webRequest = WebRequestFactory.CreateWebRequest(url);
    string response = _requestSender.DownloadString(webRequest);
    if (string.IsNullOrEmpty(response))
    {
      Logger.LogError("Не удалось получить RTSP порт",
                      "{600055D8-D755-458A-9D7B-F5E144D6EC4E}");
      return 554;
    }

    string port = Regex.Match(response, @"(?<=rtspport=)\d+").Value;
    return Basic.ConvertHelper.StringToInt(port, 554);
  }

  /// <summary>
  /// Panoramic mode is read from the constructor's parameters, while the sound flag comes from the
  /// conParams argument.
  /// </summary>
  public string CreateMediaPath(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,
                                Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
  {
    string path = string.Empty;
    // Formats other than MJPEG and H264 leave the path empty, so the result starts directly with
    // "?res=".
    switch (subParams.StreamFormat)
    {
      case Gardalor.Config.VideoStreamFormats.MJPEG:
        path = "/mjpeg";
        break;

      case Gardalor.Config.VideoStreamFormats.H264:
        path = "/h264.sdp";
        break;
    }

    // The area number is appended without a separator, so area 2 gives "/h264.sdp2". Any other
    // panoramic mode type raises ConnectionException.
    if (_conParams.PanoramicMode != null
        && subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
    {
      Gardalor.RealTimeFrameProviding.PanoramicModeAreaNumber areaNumber =
        _conParams.PanoramicMode as Gardalor.RealTimeFrameProviding.PanoramicModeAreaNumber;

      if (areaNumber == null)
      {
        throw new ConnectionException("Панорамный режим для данной камеры недоступен");
      }

      path += areaNumber.AreaNumber;
    }

    var area = GetResolutionArea();

    // Sub streams request half resolution and all other stream types full; the trailing '&' joins
    // the area string.
    if (subParams.StreamType == Gardalor.StreamTypes.Sub)
    {
      path += "?res=half&";
    }
    else
    {
      path += "?res=full&";
    }

    path += area;

    if (subParams.IsUsingCamFrameRateSetting == false)
    {
      path += string.Format("&fps={0}", subParams.LiveFrameRate);
    }

    if (subParams.IsUsingCamCompressionSetting == false)
    {
      switch (subParams.StreamFormat)
      {
        case Gardalor.Config.VideoStreamFormats.MJPEG:
          // The level is inverted before scaling, so a higher compression gives a lower quality;
          // level 3 becomes 7 on the 0..10 input range.
          int quality = ValueClamper.MapRange(10 - subParams.CompressionLevel, 0, 10, MinQuality, MaxQuality, false);
          path += string.Format("&quality={0}", quality);
          break;

        case Gardalor.Config.VideoStreamFormats.H264:
          // Unlike MJPEG, the level is scaled directly, so a higher compression gives a higher qp.
          int qp = ValueClamper.MapRange(subParams.CompressionLevel, 0, 10, MinQp, MaxQp, false);
          path += string.Format("&qp={0}", qp);
          break;
      }
    }

    if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
    {
      // A new random value is drawn on every call, so two H264 paths built with the same settings
      // still differ.
      path += string.Format("&ssn={0}", RandomSource.NextRandom(1, 65535));
    }

    if (conParams.IsSoundOn == true)
    {
      path += "&mic=on";
    }

    return path;
  }

  /// <summary>
  /// Returns the raw reply to "/get?name", which is empty or null when the request fails.
  /// </summary>
  private string GetParameter(string parameterName)
  {
    var query = string.Format("/get?{0}", parameterName);
    CgiRequest2 request = new CgiRequest2(_conParams, query);
    request.SetAuthenticationType(WebRequestAuthenticationType.Digest);
    CgiRequest2 url = request;
    var webRequest = WebRequestFactory.CreateWebRequest(url);
    var response = _requestSender.DownloadString(webRequest);
    return response;
  }

  /// <summary>
  /// Tries maxsensorwidth first. An empty reply or one containing "error" in any case switches both
  /// queries to sensorwidth and sensorheight. If either reply is then empty, both switch to
  /// imgwidth and imgheight. The width pattern has no anchor, so it also matches
  /// "maxsensorwidth=1920" and captures 1920.
  /// </summary>
  public void GetSensorResolution(out int width, out int height)
  {
    width = 0;
    height = 0;

    string widthResponse = GetParameter("maxsensorwidth");
    bool useSensorSize = false;
    if (string.IsNullOrEmpty(widthResponse) || widthResponse.IndexOf("error", StringComparison.InvariantCultureIgnoreCase) != -1)
    {
      useSensorSize = true;
      widthResponse = GetParameter("sensorwidth");
    }

    string heightResponse = GetParameter(useSensorSize ? "sensorheight" : "maxsensorheight");
    string widthPattern = "sensorwidth\\s*=\\s*(?<width>\\d+)";
    string heightPattern = "sensorheight\\s*=\\s*(?<height>\\d+)";

    if (string.IsNullOrEmpty(widthResponse) || string.IsNullOrEmpty(heightResponse))
    {
      widthResponse = GetParameter("imgwidth");
      heightResponse = GetParameter("imgheight");

      if (string.IsNullOrEmpty(widthResponse) || string.IsNullOrEmpty(heightResponse))
      {
        throw new ParsingException("Не удалось выделить ширину или высоту сенсора {837EA2A8-A8D7-4D53-9EAC-49DDA24189F8}");
      }

      widthPattern = "imgwidth\\s*=\\s*(?<width>\\d+)";
      heightPattern = "imgheight\\s*=\\s*(?<height>\\d+)";
    }

    Match widthMatch = Regex.Match(widthResponse, widthPattern);
    Match heightMatch = Regex.Match(heightResponse, heightPattern);

    // A missing number raises ParsingException, and int.Parse throws on values beyond int's range.
    // GetResolutionArea catches both.
    if (String.IsNullOrEmpty(widthMatch.Groups["width"].Value) || String.IsNullOrEmpty(heightMatch.Groups["height"].Value))
    {
      throw new ParsingException("Не удалось выделить ширину или высоту сенсора {519E8E62-4222-4B37-B626-FD8D67EE221F}");
    }

    width = int.Parse(widthMatch.Groups["width"].Value);
    height = int.Parse(heightMatch.Groups["height"].Value);
  }

  /// <summary>
  /// OutOfMemoryException is rethrown and every other failure is logged. A sensor size of 1920x1080
  /// gives "x0=0&amp;y0=0&amp;x1=1920&amp;y1=1080".
  /// </summary>
  private string GetResolutionArea()
  {
    int width = DefaultWidth;
    int height = DefaultHeight;
    try
    {
      GetSensorResolution(out width, out height);
    }
    catch (OutOfMemoryException)
    {
      throw;
    }
    catch (Exception ex)
    {
      Logger.LogError2(ex,
                       "Не удалось получить максимальное разрешение. {43D9795C-AF26-4E2B-9D95-3C886523D4D6}");
      // The reset is needed because GetSensorResolution sets both outputs to 0 before it can
      // throw.
      width = DefaultWidth;
      height = DefaultHeight;
    }

    return string.Format("x0=0&y0=0&x1={0}&y1={1}", width, height);
  }
}
