/*
 * Works out the RTSP port and media path for a camera stream and hands them to an RTSP frame
 * provider. RtspUrlBuilder reads a fast-connect flag from the sub-stream's extra parameters once,
 * in its constructor. LoadRtspSettings then either picks a fixed path without any request, or
 * starts from a codec-based path and overrides port and path from the device's RTSP parameter list
 * fetched over HTTP. RtspStreamProvider4 calls LoadRtspSettings at the start of every OpenStream,
 * so the values are reloaded before each base open.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;
using HttpRequestSender = CgiWebClient;

public class RtspUrlBuilder
{
	private const string VideoProUrlTemplate1 = "/video.pro1";
	private const string VideoProUrlTemplate2 = "/video.pro2";
	private const string FastConnectMark = "fastconnect=true";

	private readonly ConnectionParameters _conParameters;
	private readonly SubStreamParameters _subStreamParameters;

	private int _serverRtspPort;
	private string _serverStreamUrl;

	private readonly bool _autoRtspOrder;
	/// <summary>
	/// Constructed with false and used only for the parameter-list request in LoadRtspSettings.
	/// </summary>
	private readonly HttpRequestSender _rtspSettingsProvider = new HttpRequestSender(false);

	public RtspUrlBuilder(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters)
	{
		// Both fields must be assigned before the flag is computed below, since
		// AutoRtspOrderDefined reads _subStreamParameters.
		_conParameters = connectionParameters;
		_subStreamParameters = subStreamParameters;

		// Если в строке подключения указан параметр авторежима - используем его
		_autoRtspOrder = AutoRtspOrderDefined();
	}

	public bool IsFastConnect => _autoRtspOrder;

	private string GetStreamTemplate()
	{
		switch (_subStreamParameters.StreamFormat)
		{
			case VideoStreamFormats.H264:
				return "/video.h264";
			case VideoStreamFormats.MPEG4:
				return "/video.mp4";
			case VideoStreamFormats.MJPEG:
				return "/video.mjpg";
			case VideoStreamFormats.H265:
				return "/video.h265";
			default:
				throw new NotSupportedException("Не поддерживаемый кодек");
		}
	}

	public int GetServerRtspPort()
	{
		return _serverRtspPort;
	}

	public string Path()
	{
		return _serverStreamUrl;
	}

	private int RotateFishEyeAddition()
	{
		// Returns 0 for the main stream and 1 for any other. The result both chooses pro1/pro2 and
		// serves as the index in the R0/R1 setting keys.
		return _subStreamParameters.StreamType != StreamTypes.Main ? 1 : 0;
	}

	public void LoadRtspSettings()
	{
		// По умолчанию
		_serverRtspPort = 554;
		// The port is reset to 554 on every call. It stays there in fast-connect mode, where no
		// request is made.
		if (IsFastConnect)
		{
			_serverStreamUrl = RotateFishEyeAddition() == 0 ? VideoProUrlTemplate1 : VideoProUrlTemplate2;
		}
		else
		{
			// The codec path is set before the request so it remains if the page fails or lacks
			// UMEDIA. An unsupported format throws here, out of OpenStream.
			_serverStreamUrl = GetStreamTemplate();
			WebRequest webRequest = WebRequestFactory.CreateWebRequest(new CgiRequest2(_conParameters,
				"/cgi-bin/operator/param?action=list&group=General.Network.RTSP"));

			Dictionary<string, string> pageSettings = _rtspSettingsProvider.ParseKeyValues(webRequest, null, null, null);
			// On a failed fetch the defaults stay in place: port 554 and the codec path.
			if (pageSettings == null)
			{
				Logger.LogError(
					"Не удалось получить страницу с RTSP настройками. Будут использоваться параметры по умолчанию.",
					"{9R7E7A15-0D06-5D8B-BZF1-C8D604E4HF46}");
				return;
			}

			// The general port key wins; the indexed key, such as R1.Port for a sub stream, is
			// tried only when the general key is absent. 554 is passed as the fallback for an
			// unconvertible value.
			if (pageSettings.TryGetValue("root.General.Network.RTSP.Port", out var portStr) ||
				pageSettings.TryGetValue($"root.General.Network.RTSP.R{RotateFishEyeAddition()}.Port", out portStr))
			{
				_serverRtspPort = Basic.ConvertHelper.StringToInt(portStr, 554);
			}

			if (pageSettings.TryGetValue($"root.General.Network.RTSP.R{RotateFishEyeAddition()}.UMEDIA", out var umedia))
			{
				// The UMEDIA value becomes the path with a leading slash added.
				_serverStreamUrl = "/" + umedia;
			}
		}
	}

	private bool AutoRtspOrderDefined()
	{
		var parameters = _subStreamParameters.AdditionalParams;
		if (parameters == null)
			return false;

		// Spaces are stripped first, so "fastconnect = true" also matches.
		parameters = parameters.Replace(" ", string.Empty);
		return IntParser.ContainsText(parameters, FastConnectMark);
	}
}

public class RtspStreamProvider4 : RtspFrameProvider
{
	private readonly RtspUrlBuilder _RtspUrlRequester;
	public RtspStreamProvider4(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		_RtspUrlRequester = new RtspUrlBuilder(conParams, subParams);
		// Fast connect tries HTTP before TCP; otherwise TCP goes first.
		StreamOptions4.ConnectionOrder = _RtspUrlRequester.IsFastConnect ?
			RtspProtocolConnectionOrder.FirstHTTPThenTCP : RtspProtocolConnectionOrder.FirstTCPThenHTTP;
		StreamOptions4.UseKeepAlive = true;
	}

	protected override bool OpenStream(CancellationToken cancellationToken)
	{
		// Reloaded before every open, so a reconnect picks up any port or path change on the
		// device.
		_RtspUrlRequester.LoadRtspSettings();
		return base.OpenStream(cancellationToken);
	}

	protected override string GetMediaPath()
	{
		return _RtspUrlRequester.Path();
	}

	protected override int GetTcpPort()
	{
		return _RtspUrlRequester.GetServerRtspPort();
	}

	protected override NetworkStreamType GetStreamType()
	{
		return NetworkStreamType.VideoAndAudio;
	}
}
