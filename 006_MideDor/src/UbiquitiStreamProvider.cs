/*
 * Opens an RTSP stream whose port and media path come from a video profile read from the camera.
 * The provider fetches the status page to get a session cookie, posts a multipart login form with
 * that cookie, and fetches the status page again to parse the profiles. OpenStream picks one
 * profile by requested resolution or by stream type before calling the base. GetTcpPort and
 * GetMediaPath read that profile, and when it is null they fall back to 554 and a fixed
 * per-stream-type path.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Util;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Exceptions;

public class UbiquitiStreamProvider : RtspFrameProvider
{
  private const int MainProfileIndex = 0;
  private const int AuxiliaryProfileIndex = 2;
  /// <summary>
  /// Each match needs path, port, width and height in that order, with width and height adjacent.
  /// For example, "path": "/live/ch00_0", ... "port": 554, ... "width": 1280, "height": 720 gives a
  /// profile with port 554, that path and 1280x720.
  /// </summary>
  private static readonly Regex ProfileRegex = new Regex("\"path\"\\s*:\\s*\"(?<path>.*?)\",.*?\"port\"\\s*:\\s*(?<rtspPort>\\d+).*?width\"\\s*:\\s*(?<width>\\d+),\\s*\"height\"\\s*:\\s*(?<height>\\d+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
  /// <summary>
  /// Captures the cookie name and value up to the semicolon. A Set-Cookie value without a trailing
  /// ";" gives an empty group, and GetVideoProfiles returns null.
  /// </summary>
  private static readonly Regex SessionIdRegex = new Regex("(?<ssid>AIROS_SESSIONID=.*?);", RegexOptions.IgnoreCase);
  /// <summary>
  /// Set on every OpenStream call. It is null when fetching or selecting a profile fails.
  /// </summary>
  private UbiquitiVideoProfile videoProfile;

  public UbiquitiStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
    : base(conParams, subParams)
  {
    client.UseKeepAlive = true;
  }

  protected override int GetTcpPort()
  {
    // With no profile, 554 is used regardless of stream type.
    if (this.videoProfile == null)
    {
      Logger.LogError("На камере Ubiquiti отсутствует видеопрофиль. Установлен RTSP-порт по умолчанию {681A6F91-F905-4108-8F6F-BB2DCFF21C15}");
      return 554;
    }
    return this.videoProfile.RtspPort;
  }

  protected override string GetMediaPath()
  {
    if (this.videoProfile == null)
    {
      Logger.LogError("На камере Ubiquiti отсутствует видеопрофиль. Установлен медиапуть по умолчанию {ABB8AA1D-1B9A-4E7E-B5D5-CC1EDEC0AC0D}");
      // Only Main and Extra have default paths; any other stream type throws here.
      return this.GetDefaultPath(this.subParams.StreamType);
    }
    return this.videoProfile.MediaPath;
  }

  /// <summary>
  /// The profile must be chosen before base.OpenStream so the port and path overrides see it.
  /// Resolution matching applies unless the camera's own resolution setting is in use. Otherwise
  /// Main takes profile 0 and Extra takes profile 2.
  /// </summary>
  protected override bool OpenStream(CancellationToken cancellationToken)
  {
    List<UbiquitiVideoProfile> profiles = this.GetVideoProfiles();
    if (profiles == null || profiles.Count == 0)
      this.videoProfile = (UbiquitiVideoProfile) null;
    else if (!this.subParams.IsUsingCamResolutionSetting)
      this.videoProfile = this.SelectProfileByResolution((IEnumerable<UbiquitiVideoProfile>) profiles, new Resolution(this.subParams.VideoResolution.Width, this.subParams.VideoResolution.Height));
    else
      this.videoProfile = this.SelectProfileByStreamType(profiles, this.subParams.StreamType);
    return base.OpenStream(cancellationToken);
  }

  private List<UbiquitiVideoProfile> GetVideoProfiles()
  {
    try
    {
      // The first request only collects headers. A missing Set-Cookie or an unparsable one returns
      // null, which leaves videoProfile null.
      string statusUrl = string.Format((IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, "http://{0}:{1}{2}", (object) this.IpAddress, (object) this.HttpPort, (object) "/status.cgi");
      Dictionary<string, string> dictionary = HttpDeviceHelper.GetResponseHTTPHeaders(this.credentials, statusUrl, false);
      if (dictionary == null || !dictionary.ContainsKey("Set-Cookie"))
      {
        Logger.LogError("Не удалось получить Cookie для получения видеопрофилей");
        return null;
      }
      string sessionCookie = UbiquitiStreamProvider.SessionIdRegex.Match(dictionary["Set-Cookie"]).Groups["ssid"].Value;
      if (string.IsNullOrEmpty(sessionCookie))
      {
        Logger.LogError("Не удалось распарсить Cookie для получения видеопрофилей");
        return null;
      }
      string url = string.Format((IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, "http://{0}:{1}{2}", (object) this.IpAddress, (object) this.HttpPort, (object) "/login.cgi");
      string loginForm = this.BuildLoginForm();
      byte[] bytes = Encoding.UTF8.GetBytes(loginForm);
      // The login post carries the session cookie, and the next status request sends the same
      // cookie. The Content-Type boundary must match the one used in BuildLoginForm.
      HttpDeviceHelper.PostBytesText(this.credentials, url, bytes, Encoding.UTF8, false, "multipart/form-data; boundary=----WebKitFormBoundaryoOeYvB24GRKoQ1pd", false, sessionCookie);
      string input = HttpDeviceHelper.GetTextWithCookie(this.credentials, statusUrl, sessionCookie, false);
      MatchCollection matchCollection = UbiquitiStreamProvider.ProfileRegex.Matches(input);
      List<UbiquitiVideoProfile> profiles = new List<UbiquitiVideoProfile>();
      foreach (Match match in matchCollection)
      {
        // Unparsable numbers become 0, so such a profile is kept with port 0 or zero size.
        int width = Basic.ConvertHelper.StringToInt(match.Groups["width"].Value, 0);
        int height = Basic.ConvertHelper.StringToInt(match.Groups["height"].Value, 0);
        int rtspPort = Basic.ConvertHelper.StringToInt(match.Groups["rtspPort"].Value, 0);
        string path = match.Groups["path"].Value;
        profiles.Add(new UbiquitiVideoProfile(rtspPort, path, new VideoResolution3(width, height)));
      }
      return profiles;
    }
    catch (Exception ex)
    {
      Logger.LogError2(ex, "Ошибка при получении видеопрофилей на камере Ubiquiti");
      return null;
    }
  }

  private UbiquitiVideoProfile SelectProfileByStreamType(List<UbiquitiVideoProfile> profiles, StreamTypes streamType)
  {
    switch (streamType)
    {
      case Gardalor.StreamTypes.Main:
        if (profiles.Count == 0)
          return (UbiquitiVideoProfile) null;
        return profiles[MainProfileIndex];
      // Extra uses index 2, so at least three profiles are required. With fewer, the result is
      // null and the defaults apply.
      case Gardalor.StreamTypes.Extra:
        if (profiles.Count < 3)
          return (UbiquitiVideoProfile) null;
        return profiles[AuxiliaryProfileIndex];
      default:
        throw new UnsupportedException("Попытка выбрать не существующий тип потока");
    }
  }

  private UbiquitiVideoProfile SelectProfileByResolution(IEnumerable<UbiquitiVideoProfile> profiles, Resolution resolution)
  {
    ResolutionMatcher matcher = new ResolutionMatcher(profiles);
    // The as cast yields null if the matcher returns null or an object of another profile type.
    return matcher.FindClosest(resolution) as UbiquitiVideoProfile;
  }

  private string GetDefaultPath(StreamTypes streamType)
  {
    switch (streamType)
    {
      case Gardalor.StreamTypes.Main:
        return "/live/ch00_0";
      case Gardalor.StreamTypes.Extra:
        return "/live/ch02_0";
      default:
        throw new UnsupportedException("Попытка выбрать не существующий тип потока");
    }
  }

  /// <summary>
  /// Body lines start with the boundary plus two extra dashes, and the final boundary ends with
  /// "--", as multipart framing requires. Login and password are inserted as given.
  /// </summary>
  private string BuildLoginForm()
  {
    return string.Format((IFormatProvider) System.Globalization.CultureInfo.InvariantCulture, "------WebKitFormBoundaryoOeYvB24GRKoQ1pd\r\nContent-Disposition: form-data; name=\"uri\"\r\n\r\n /status.cgi\r\n------WebKitFormBoundaryoOeYvB24GRKoQ1pd\r\nContent-Disposition: form-data; name=\"username\"\r\n\r\n{0}\r\n------WebKitFormBoundaryoOeYvB24GRKoQ1pd\r\nContent-Disposition: form-data; name=\"password\"\r\n\r\n{1}\r\n------WebKitFormBoundaryoOeYvB24GRKoQ1pd--\r\n", (object) this.conParams.Login, (object) this.conParams.Password);
  }
}
