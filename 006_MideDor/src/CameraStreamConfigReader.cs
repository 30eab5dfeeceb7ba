using System;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Util;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using HttpRequestSender = CgiWebClient;

// Moved verbatim out of the out _MideDor_AssemblyPluginMideDor.cs: EtroVision's stream settings reader.
public class CameraStreamConfigReader
{
	private readonly SubStreamParameters _subParams;
	private readonly ConnectionParameters _conParams;
	private readonly HttpRequestSender _requestSender = new HttpRequestSender(false);
	private readonly Regex _profileRegex = new Regex(@"(?<=Profile\s*)\d+");

	public CameraStreamConfigReader(ConnectionParameters conParam, SubStreamParameters subParams = null)
	{
		_conParams = conParam;
		_subParams = subParams;
	}

	public Int32 GetProfileNumber()
	{
		Int32 profile = 1;

		// _subParams must be non-null here, although the constructor allows it to be omitted; it
		// may only be left out by callers that use GetCameraConfig or GetRtspMediaPath alone.
		if (_subParams.IsUsingCamProfileSetting == false)
		{
			Match match = _profileRegex.Match(_subParams.Profile);
			// If the profile name holds no number after "Profile", profile 1 is used; e.g.
			// "Profile 3" gives 3, "Main" gives 1.
			profile = match.Success ? Int32.Parse(match.Value) : 1;
		}
		else
		{
			// With the camera's own profile setting in use, the main stream reads profile 1 and
			// every other stream type reads profile 2.
			profile = _subParams.StreamType == Gardalor.StreamTypes.Main ? 1 : 2;
		}

		return profile;
	}

	public String GetRtspMediaPath()
	{
		String streamParams = GetCameraConfig("/config/stream.cgi");

		// A missing RTSP path is reported as null, while a missing MJPEG resolution throws
		// ConnectionException; callers must handle both behaviours.
		if (String.IsNullOrEmpty(streamParams))
		{
			Logger.LogError("EtroVision: Не удалось получить RTSP-параметры подключения");

			return null;
		}

		// Takes the first "stream_name" value in the reply and keeps only its word characters; the
		// path stops at the first character such as '/' or '.'.
		Match match = Regex.Match(streamParams, @"stream_name\s*""\s*:\s*""\s*(?<servMediaPath>\w+)");

		if (!match.Groups["servMediaPath"].Success)
		{
			Logger.LogError("EtroVision: Не удалось получить медиа-путь для RTSP-подключения");

			return null;
		}

		return match.Groups["servMediaPath"].Value;
	}

	public Resolution GetMjpegResolution()
	{
		Int32 profile = GetProfileNumber();
		String videoProfiles = GetCameraConfig("/config/video.cgi");

		if (String.IsNullOrEmpty(videoProfiles))
		{
			throw new ConnectionException("EtroVision: Ошибка при получении параметров видео профиля");
		}

		// The lazy ".*?" matches the first resolution after the "profile_id_N" marker, so a
		// profile with no resolution of its own would pick up the next profile's value. The
		// profile number goes into the pattern as digits only.
		Regex videoProfileRegex = new Regex(String.Format(@"profile_id_{0}.*?resolution""\s*:\s*""(?<width>\d+)x(?<height>\d+)", profile));
		Match match = videoProfileRegex.Match(videoProfiles);

		if (!match.Success)
		{
			throw new ConnectionException("EtroVision: Не удалось получить разрешение для MJPEG. Процесс подключения к камере прерван");
		}

		// Both groups match only digits, so Parse throws only when a value exceeds Int32, e.g. a
		// width of "99999999999".
		Int32 width = Int32.Parse(match.Groups["width"].Value);
		Int32 height = Int32.Parse(match.Groups["height"].Value);

		return new Resolution(width, height);
	}

	public String GetCameraConfig(String resPath)
	{
		CgiRequest2 request = new CgiRequest2(_conParams, resPath);

		WebRequest webRequest = WebRequestFactory.CreateWebRequest(request);

		String response = _requestSender.DownloadString(webRequest);

		return response;
	}
}
