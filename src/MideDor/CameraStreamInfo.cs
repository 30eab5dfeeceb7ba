/*
 * Queries the camera's CGI over HTTP and pulls single values out of the text reply with regular
 * expressions: the RTSP port and an access name. Both methods send a GET built from the shared
 * connection parameters through one client kept for the object's lifetime. Each logs an error when
 * the reply is empty.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Device.CameraService;
using Basic.Device.Ptz;
using Basic.HTTP;
using Basic.LogWriter;

namespace MideDor
{
  public class CameraStreamInfo
  {
    private readonly ConnectionParameters _conParams;
    private readonly CgiWebClient _httpClient = new CgiWebClient(false);

    public CameraStreamInfo(ConnectionParameters conParams)
    {
      _conParams = conParams;
    }

    public Int32 GetRtspPort(String url)
    {
      RequestSettings request = new RequestSettings(_conParams, url);
      WebRequest webRequest = WebRequestFactory.CreateGetRequest(request);
      String response = _httpClient.DownloadString(webRequest);
      if (String.IsNullOrEmpty(response))
      {
        ErrorLogger.LogError("A5686D00-861F-48AD-9D09-BF480EE908C1");
        return 554;
      }
      // Takes the digits after network_rtsp_port=' and passes 554, the standard RTSP port, as the
      // converter's fallback. When nothing matches, the converter gets an empty string.
      Int32 port = Basic.ConvertHelper.StringToInt(Regex.Match(response, "(?<=network_rtsp_port=')(\\d+)").ToString(), 554);
      return port;
    }

    public String GetAccessName(String url)
    {
      RequestSettings request = new RequestSettings(_conParams, url);
      WebRequest webRequest = WebRequestFactory.CreateGetRequest(request);
      String response = _httpClient.DownloadString(webRequest);
      if (String.IsNullOrEmpty(response))
      {
        ErrorLogger.LogError("0213CB6C-2A39-486C-92B3-255055A3B2A4");
        return null;
      }
      // The greedy .* runs to the last apostrophe on the line. A failed match gives an empty
      // string, unlike the null returned for an empty reply.
      String accessName = Regex.Match(response, "(?<=accessname=')(.*)(?=')").ToString();
      return accessName;
    }
  }
}
