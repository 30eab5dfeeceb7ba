/*
 * Builds live stream URLs and reads device settings for one camera. The full parameter list is
 * downloaded once, on first use by GetCameraId (panoramic case), GetRtspPort, GetAudioCodec or
 * GetPresetNames, and shared by them. ExecutionAndPublication lets concurrent first callers
 * trigger only one download, and an exception thrown by the download is cached and rethrown on
 * later reads. BuildStreamUrl needs the sub-stream parameters, which the constructor lets the
 * caller omit.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor.Compression;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Collections;
using Basic.Data;
using Basic.Device.CameraService;
using Basic.Diagnostics;
using Basic.Exceptions;
using Basic.Font;
using Basic.Math;
using Basic.Math.Measurement;
using Basic.Streaming;
using Basic.Web;

internal class AxisCameraDevice
{
	private const int VideoBitrateUnlimited = 0;

	internal const string DefaultCameraId = "1";

	private const int CompressionMultiplier = 10;

	private const string MjpegPath = "/axis-cgi/mjpg/video.cgi";

	private const string MediaPath = "/axis-media/media.amp";

	private const string Mpeg4Path = "/mpeg4/media.amp";

	private const string H264Codec = "h264";

	/// <summary>
	/// Static, so one reader is shared by every instance.
	/// </summary>
	private static readonly HttpResponseReader HttpHelper = new HttpResponseReader(false);

	private readonly ConnectionParameters _conParams;

	private readonly SubStreamParameters _subParams;

	private readonly Lazy<string> _parameters;

	public AxisCameraDevice(ConnectionParameters conParams, SubStreamParameters subParams = null)
	{
		_conParams = conParams;
		_subParams = subParams;
		_parameters = new Lazy<string>(LoadParameters, LazyThreadSafetyMode.ExecutionAndPublication);
	}

	/// <summary>
	/// Channel number wins over panoramic mode; "1" is the default id, which the stream path code
	/// omits from the URL.
	/// </summary>
	public string GetCameraId()
	{
		if (_conParams.IsMultiChannelServer)
		{
			return _conParams.ChannelNum.ToString();
		}
		if (_conParams.PanoramicMode != null)
		{
			return PanoramicModeHelper.GetPanoramicMode(_conParams.PanoramicMode, _parameters.Value);
		}
		return "1";
	}

	/// <summary>
	/// For example "root.Network.RTSP.Port=8554" gives 8554; an empty list or no such line gives
	/// the standard port 554.
	/// </summary>
	public int GetRtspPort()
	{
		string value = _parameters.Value;
		if (!string.IsNullOrEmpty(value))
		{
			Match match = Regex.Match(value, "root.Network.RTSP.Port=(?<rtspPort>\\d+)", RegexOptions.IgnoreCase);
			if (match.Success)
			{
				return int.Parse(match.Groups["rtspPort"].Value);
			}
		}
		return 554;
	}

	/// <summary>
	/// Each "IsUsingCam...Setting" flag leaves that option to the camera, so no query parameter is
	/// added. For H.264 on camera "2" with compression level 3 and 15 fps the query holds
	/// videocodec=h264, camera=2, compression=30 and fps=15.
	/// </summary>
	public string BuildStreamUrl()
	{
		NameValueCollection nameValueCollection = new NameValueCollection();
		string text = GetCameraId();
		string text2 = GetStreamPath(text, nameValueCollection);
		if (!_subParams.IsUsingCamResolutionSetting)
		{
			string text3 = ResolutionFormatter.FormatResolution(_subParams.VideoResolution);
			nameValueCollection.Add("resolution", text3);
		}
		if (!_subParams.IsUsingCamCompressionSetting)
		{
			// The level is scaled by ten, so level 5 is sent as compression=50.
			nameValueCollection.Add("compression", (_subParams.CompressionLevel * 10).ToString(CultureInfo.InvariantCulture));
		}
		if (!_subParams.IsUsingCamFrameRateSetting)
		{
			nameValueCollection.Add("fps", _subParams.LiveFrameRate.ToString(CultureInfo.InvariantCulture));
		}
		if (_conParams.IsPTZ)
		{
			// PTZ cameras request videobitrate=0, the value kept as VideoBitrateUnlimited.
			nameValueCollection.Add("videobitrate", 0.ToString(CultureInfo.InvariantCulture));
		}
		// Event data is requested when I/O processing or camera motion detection needs it.
		if (_conParams.IsIOProcessingOn || _conParams.IsCamMDEnabled)
		{
			nameValueCollection.Add("event", "on");
		}
		string text4 = QueryStringBuilder.Build(nameValueCollection);
		// AdditionalParams is appended verbatim, after "?" when no other option was built,
		// otherwise after "&".
		if (!string.IsNullOrEmpty(_subParams.AdditionalParams))
		{
			if (string.IsNullOrEmpty(text4))
			{
				text4 = "?" + _subParams.AdditionalParams;
			}
			else
			{
				text4 = string.Join("&", new string[2] { text4, _subParams.AdditionalParams });
			}
		}
		text2 += text4;
		return text2;
	}

	/// <summary>
	/// Returns the path for the configured format and adds codec and camera options to c as a side
	/// effect. MPEG-4 puts the camera id in the path instead, so "2" gives "/mpeg4/2/media.amp";
	/// any other format throws SubStreamException.
	/// </summary>
	private string GetStreamPath(string b, NameValueCollection c)
	{
		string result;
		switch (_subParams.StreamFormat)
		{
		case VideoStreamFormats.H264:
			result = "/axis-media/media.amp";
			c.Add("videocodec", "h264");
			if (b != "1")
			{
				c.Add("camera", b.ToString(CultureInfo.InvariantCulture));
			}
			break;
		case VideoStreamFormats.MPEG4:
			result = ((!(b == "1")) ? string.Format("/mpeg4/{0}/media.amp", (object)b) : "/mpeg4/media.amp");
			break;
		case VideoStreamFormats.MJpeg:
			result = "/axis-cgi/mjpg/video.cgi";
			if (b != "1")
			{
				c.Add("camera", b.ToString(CultureInfo.InvariantCulture));
			}
			break;
		default:
			throw new SubStreamException("Неверный формат потока Axis MPQ-Series. {35BF45B3-3562-459E-81D0-A29D74C46103}");
		}
		return result;
	}

	private string LoadParameters()
	{
		return CgiRequestExecutor.ExecuteGetRequest(HttpHelper, _conParams, "/axis-cgi/param.cgi?action=list");
	}

	private string LoadApplicationsList()
	{
		return CgiRequestExecutor.ExecuteGetRequest(HttpHelper, _conParams, "/axis-cgi/applications/list.cgi");
	}

	/// <summary>
	/// Takes the first AudioEncoding, BitRate and SampleRate values anywhere in the list. An empty
	/// list throws ConnectionException and any missing value throws ParsingException. The BitRate
	/// number is passed as the first TimedAudioFormat argument and the last AacAudioFormat
	/// argument; SampleRate is used only for AAC. g726 and g721 map to a timed format, g711 to the
	/// basic format, and every other encoding to HE-AAC, 16-bit, one channel.
	/// </summary>
	public IAudioFormat GetAudioCodec()
	{
		string value = _parameters.Value;
		if (string.IsNullOrEmpty(value))
		{
			throw new ConnectionException("Ошибка при получении параметров аудиокодека");
		}
		Match match = Regex.Match(value, "(?<=AudioEncoding=)(\\w+)");
		Match match2 = Regex.Match(value, "(?<=BitRate=)(\\d+)");
		Match match3 = Regex.Match(value, "(?<=SampleRate=)(\\d+)");
		if (!match.Success || !match2.Success || !match3.Success)
		{
			throw new ParsingException("Ошибка при парсинге параметров аудиокодека");
		}
		int audioSampleRate = int.Parse(match2.Value);
		int num = int.Parse(match3.Value);
		if (string.Compare(match.Value, "g726", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(match.Value, "g721", StringComparison.OrdinalIgnoreCase) == 0)
		{
			return new TimedAudioFormat(audioSampleRate, GBitOrder.Intel, 8000);
		}
		if (string.Compare(match.Value, "g711", StringComparison.OrdinalIgnoreCase) == 0)
		{
			return new BasicSoundFormat();
		}
		return new AacAudioFormat(AACProfile.HE, num, 16, 1, audioSampleRate);
	}

	/// <summary>
	/// ToArray forces the lazy enumeration, so the regex runs here.
	/// </summary>
	public string[] GetPresetNames()
	{
		string b = _parameters.Value;
		return Enumerable.ToArray(EnumeratePresetNames(b));
	}

	/// <summary>
	/// The body runs only when enumeration starts, so a null list throws then rather than at the
	/// call. For example "root.PTZ.Preset.P0.Position.P12.Name=Gate\r" yields "Gate".
	/// </summary>
	internal static IEnumerable<string> EnumeratePresetNames(string b)
	{
		// ".+" stops at "\n", and the Replace below strips a trailing "\r". The preset "P\d" matches
		// only a single-digit index, while the position index may have any number of digits.
		MatchCollection matches = Regex.Matches(b, "root.PTZ.Preset.P\\d.Position.P\\d+.Name=(?<presetName>.+)", RegexOptions.IgnoreCase);
		for (int i = 0; i < matches.Count; i++)
		{
			yield return matches[i].Groups["presetName"].Value.Replace("\r", "").Replace("\n", "");
		}
	}
}
