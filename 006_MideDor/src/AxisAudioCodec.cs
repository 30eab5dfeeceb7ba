/*
 * Answers questions about one Axis camera using two HTTP replies, the param.cgi parameter dump and
 * the applications list. Each reply is fetched at most once per instance, on first use, and is
 * then shared by the methods that parse it: the channel id, RTSP port, audio codec and preset
 * names come from the parameter dump, and the VMD check comes from the applications list.
 * BuildStreamUrl combines the channel id with the sub-stream settings into a media URL.
 * BuildStreamUrl reads _subParams, so it needs an instance built with sub-stream parameters.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Annotations;
using Basic.Device.CameraService;
using Basic.Exceptions;

#endregion

internal class AxisAudioCodec
{
	internal const string DefaultChannelId = "1";
	/// <summary>
	/// Scales the sub-stream compression level to the camera's value, e.g. level 3 is sent as
	/// compression=30.
	/// </summary>
	private const int CompressionCoefficient = 10;

	/// <summary>
	/// Static, so one client is shared by every instance for all requests.
	/// </summary>
	private static readonly CameraWebClient _webClient = new CameraWebClient(false);

	[NotNull]
	private readonly ConnectionParameters _conParams;
	[CanBeNull]
	private readonly SubStreamParameters _subParams;

	[NotNull]
	private readonly Lazy<string> _axisParameters;
	[NotNull]
	private readonly Lazy<string> _axisApplications;
	[NotNull]
	private readonly Version _minVmdVersion = new Version(3, 0);

	public AxisAudioCodec([NotNull] ConnectionParameters conParams, SubStreamParameters subParams = null)
	{
		_conParams = conParams;
		_subParams = subParams;
		
		// ExecutionAndPublication runs each request once even under concurrent first access, and
		// an exception from the first attempt is cached and rethrown on later reads.
		_axisParameters = new Lazy<string>(() => GetAxisParameters(), LazyThreadSafetyMode.ExecutionAndPublication);
		_axisApplications = new Lazy<string>(() => GetAxisApplications(), LazyThreadSafetyMode.ExecutionAndPublication);
	}

	[NotNull]
	public string ResolveChannelId()
	{
		// Precedence is multi-channel number first, then the panoramic mapping, then channel "1".
		if (_conParams.IsMultiChannelServer)
		{
			return _conParams.ChannelNum.ToString();
		}
		if (_conParams.PanoramicMode != null)
		{
			return PanoramicModeMapper.GetPanoramicMode(_conParams.PanoramicMode, _axisParameters.Value);
		}
		return DefaultChannelId;
	}

	public int GetRtspPort()
	{
		var axisParamString = _axisParameters.Value;
		if (!string.IsNullOrEmpty(axisParamString))
		{
			// Falls back to port 554 when the dump is empty or has no such key, e.g.
			// "root.Network.RTSP.Port=8554" gives 8554.
			var rtspPortMatch = Regex.Match(axisParamString, "root.Network.RTSP.Port=(?<rtspPort>\\d+)", RegexOptions.IgnoreCase);
			if (rtspPortMatch.Success)
			{
				return int.Parse(rtspPortMatch.Groups["rtspPort"].Value);
			}
		}
		return 554;
	}

	[NotNull]
	public string BuildStreamUrl()
	{
		var axisParams = new System.Collections.Specialized.NameValueCollection();

		string camNum = ResolveChannelId();
		// The base URL step can already add videocodec or camera entries to axisParams, so those
		// come before the quality settings in the query.
		string axisUrl = GetBaseUrlFromStreamFormat(camNum, axisParams);

		string streamParamsString;
		// Each IsUsingCam flag set to true keeps the camera's own setting, and the matching query
		// parameter is left out.
		if (!_subParams.IsUsingCamResolutionSetting)
		{
			string camResolution = ResolutionFormatter.ToResolutionString(_subParams.VideoResolution);
			axisParams.Add("resolution", camResolution);
		}
		if (!_subParams.IsUsingCamCompressionSetting)
		{
			axisParams.Add("compression", (_subParams.CompressionLevel * CompressionCoefficient).ToString(CultureInfo.InvariantCulture));
		}
		if (!_subParams.IsUsingCamFrameRateSetting)
		{
			axisParams.Add("fps", _subParams.LiveFrameRate.ToString(CultureInfo.InvariantCulture));
		}
		if (_conParams.IsPTZ)
		{
			axisParams.Add("videobitrate", 0.ToString(CultureInfo.InvariantCulture));
		}
		if (_conParams.IsIOProcessingOn || _conParams.IsCamMDEnabled)
		{
			axisParams.Add("event", "on");
		}
		streamParamsString = ClientInfo.BuildQueryString(axisParams);

		// AdditionalParams is appended as it is: it starts the query with "?" when nothing else
		// was built, otherwise it is joined with "&".
		if (!string.IsNullOrEmpty(_subParams.AdditionalParams))
		{
			if (string.IsNullOrEmpty(streamParamsString))
			{
				streamParamsString = $"?{_subParams.AdditionalParams}";
			}
			else
			{
				streamParamsString = string.Join("&", streamParamsString, _subParams.AdditionalParams);
			}
		}

		axisUrl += streamParamsString;
		return axisUrl;
	}

	[NotNull]
	private string GetBaseUrlFromStreamFormat([NotNull] string camNum, [NotNull] System.Collections.Specialized.NameValueCollection axisParams)
	{
		const string axisArMpeg4Url = "/mpeg4/media.amp";
		const string axisArGeneralUrl = "/axis-media/media.amp";
		const string axisMPQJpegUrl = "/axis-cgi/mjpg/video.cgi";
		const string videoCodec = "h264";
		string axisUrl;
		// H264 and Mjpeg carry a channel other than "1" as a camera parameter, while Mpeg4 puts it
		// in the path, e.g. channel "2" gives "/mpeg4/2/media.amp"; any other format throws
		// SubStreamException.
		switch (_subParams.StreamFormat)
		{
			case VideoStreamFormats.H264:
				axisUrl = axisArGeneralUrl;
				axisParams.Add("videocodec", videoCodec);
				if (camNum != "1")
					axisParams.Add("camera", camNum.ToString(CultureInfo.InvariantCulture));
				break;
			case VideoStreamFormats.Mpeg4:
				axisUrl = (camNum != "1") ? $"/mpeg4/{camNum}/media.amp" : axisArMpeg4Url;
				break;
			case VideoStreamFormats.Mjpeg:
				axisUrl = axisMPQJpegUrl;
				if (camNum != "1")
					axisParams.Add("camera", camNum.ToString(CultureInfo.InvariantCulture));
				break;
			default:
				throw new SubStreamException("Неверный формат потока Axis MPQ-Series. {35BF45B3-3562-459E-81D0-A29D74C46103}");
		}
		return axisUrl;
	}

	private string GetAxisParameters()
	{
		const string serviceUrl = "/axis-cgi/param.cgi?action=list";
		// Reached only through _axisParameters, so each instance sends it at most once.
		var response = HttpRequester.ExecuteGetRequest(_webClient, _conParams, serviceUrl);
		return response;
	}

	private string GetAxisApplications()
	{
		const string serviceUrl = "/axis-cgi/applications/list.cgi";
		var response = HttpRequester.ExecuteGetRequest(_webClient, _conParams, serviceUrl);
		return response;
	}

	[NotNull]
	public AudioCodec GetAudioCodec()
	{
		var axisParamString = _axisParameters.Value;

		if (string.IsNullOrEmpty(axisParamString))
		{
			throw new ConnectionException("Ошибка при получении параметров аудиокодека");
		}

		// Each lookbehind takes the first occurrence in the whole dump, so with several audio
		// entries the first one decides.
		var audioCodecMatch = Regex.Match(axisParamString, "(?<=AudioEncoding=)(\\w+)");
		var bitRateMatch = Regex.Match(axisParamString, "(?<=BitRate=)(\\d+)");
		var sampleRateMatch = Regex.Match(axisParamString, "(?<=SampleRate=)(\\d+)");

		// All three values must be present; an empty dump throws ConnectionException instead.
		if (!audioCodecMatch.Success || !bitRateMatch.Success || !sampleRateMatch.Success)
		{
			throw new ParsingException("Ошибка при парсинге параметров аудиокодека");
		}

		var bitRate = int.Parse(bitRateMatch.Value);
		var sampleRate = int.Parse(sampleRateMatch.Value);

		// Codec names are compared ignoring case, g726 and g721 give ADPCM with a fixed 8000 rate
		// and ignore the parsed sample rate, g711 takes no parsed values, and every other name
		// falls through to AAC with the parsed sample rate and bit rate.
		if (string.Compare(audioCodecMatch.Value, "g726", StringComparison.OrdinalIgnoreCase) == 0 ||
			string.Compare(audioCodecMatch.Value, "g721", StringComparison.OrdinalIgnoreCase) == 0)
		{
			return new AdpcmAudioCodec(bitRate, GBitOrder.LittleEndian, 8000);
		}
		else if (string.Compare(audioCodecMatch.Value, "g711", StringComparison.OrdinalIgnoreCase) == 0)
		{
			return new G711AudioCodec();
		}
		else
		{
			return new AacAudioCodec(AACProfile.LC, sampleRate, 16, 1, bitRate);
		}
	}

	#region Получение списка пресетов с камеры

	[NotNull]
	public string[] GetPresetNames()
	{
		var axisParamString = _axisParameters.Value;
		return Tags(axisParamString).ToArray();
	}

	/// <summary>
	/// \d+ matches one or more digits on each side, so presets of any number are found.
	/// </summary>
	private static readonly Regex _axisTagRegx = new Regex(@"root.PTZ.Preset.P\d+.Position.P\d+.Name=(?<presetName>.+)", RegexOptions.IgnoreCase);
	[NotNull, ItemNotNull]
	internal static IEnumerable<string> Tags(string s)
	{
		var matches = _axisTagRegx.Matches(s);
		for (int i = 0; i < matches.Count; i++)
		{
			// The pattern ".+" stops before "\n" but keeps a trailing "\r" from CRLF text, so
			// "Name=Home\r\n" captures "Home\r", and this strips it to "Home".
			var str = matches[i].Groups["presetName"].Value.Replace("\r", "").Replace("\n", "");
			yield return str;
		}
	}
	#endregion

	#region получение наличия и версии модуля VMD на камере

	/// <summary>
	/// Проверяет наличие и версию модуля VMD на камере
	/// </summary>
	public bool HasMinVmdVersion()
	{
		var res = _axisApplications.Value;

		// True only for a vmd3 or vmd entry whose version is at least 3.0, e.g. "2.1" gives false
		// and "3.0" gives true.
		if (TryParseVmdVersion(res, out var vmdVersion) && vmdVersion >= _minVmdVersion)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// парсинг версии установленного модуля VMD на камере
	/// </summary>
	/// <param name="src">поставляется с метода GetAxisApplications()</param>
	internal static bool TryParseVmdVersion(string src, out Version version)
	{
		version = default;
		XDocument doc;
		try
		{
			doc = XDocument.Parse(src);
		}
		catch (System.Xml.XmlException)
		{
			// Text that is not XML counts as "no VMD" and is not raised as an error.
			return false;
		}

		var list = doc.Root?.Elements().ToList();
		if (list == null)
		{
			return false;
		}

		// The name is compared in lower case, so "VMD3" also matches; elements without a Name
		// attribute are skipped, and vmd3 is preferred over vmd.
		var element = list.FirstOrDefault(item => (item.Attribute("Name")?.Value.ToLower() == "vmd3"));

		if (element == null)
			element = list.FirstOrDefault(item => (item.Attribute("Name")?.Value.ToLower() == "vmd"));

		if (element == null)
			return false;

		var vmdVersion = element.Attribute("Version")?.Value;
		if (string.IsNullOrEmpty(vmdVersion))
			return false;

		// Returns false with version null for text such as "3.x" that Version cannot parse.
		return Version.TryParse(vmdVersion, out version);
	}
	#endregion
}
