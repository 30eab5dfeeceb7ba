using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Exceptions;
using Basic.Protocols.RtspRtp.Rtsp;

internal class ArchivePlaybackStream2 : ArchiveSubStreamBase
{
	private readonly SamsungArchiveClient _archiveInfoProvider;

	public ArchivePlaybackStream2(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
	{
		_archiveInfoProvider = new SamsungArchiveClient(conParams);
		StreamOptions2.SetConnectionOrder(RtspProtocolConnectionOrder.Udp);
	}

	protected override Boolean InitializePlayback()
	{
		// Для камер Samsung в запросе RTSP, для архивных сессий, нельзя указывать кодировку
		StreamOptions2.VideoFormat = _archiveInfoProvider.GetCurrentVideoStreamFormat();

		Boolean result = base.InitializePlayback();

		// Необходимо получить актуальное значение Scale:
		// http://s2017-2.fruct.org/files/s2017-2__p093__pOruChNkOMxB.pdf
		// Common Interface of Samsung Network Video Products -> 2.3.2.3.1 Playback control
		PlaybackRtspSession rtspClient = RtspSession as PlaybackRtspSession;
		// The session must be a PlaybackRtspSession to read the reported speed. Otherwise
		// connecting fails rather than showing a stream that cannot be read.
		if (rtspClient == null)
		{
			// При таком маловероятном событии показывать, что подключились, так как мы не знаем, как будем читать данные - неправильно.
			throw new NoNullAllowedException("Не удалось преобразовать тип Rtsp-клиента");
		}
		// The speed the camera reported replaces the requested one, so GetSpeedString sends the
		// value the camera actually accepted.
		ArchiveSubParams.Speed = rtspClient.GetReceivedSpeed();
		
		return result;			
	}

	protected override String GetRequestPath()
	{
		return "/recording/play.smp";
	}

	protected override FragmentSource CreateFragmentSource(StreamRequest request)
	{
		return new RtspArchiveClient(request, TcpClientFactory, StartTime, EndTime, CurrentScale, null);
	}

	protected override List<ArchiveFragment> GetArchiveFragments(DateTime startDate, DateTime endDate)
	{
		return _archiveInfoProvider.GetArchiveFragments(startDate, endDate);
	}

	protected override int GetRtspPort()
	{
		return 554;
	}

	protected override TimeSpan GetTimeZoneOffset()
	{
		// Zero, because archive times are already converted to UTC with the camera's own zone.
		return TimeSpan.Zero;
	}

	protected override String GetSpeedString()
	{
		// Данный метод переопределен, чтобы получить актуальное значение,
		// посылаемое на камеру, после обработки ответа камеры http://s2017-2.fruct.org/files/s2017-2__p093__pOruChNkOMxB.pdf
		// Common Interface of Samsung Network Video Products -> 2.3.2.3.1 Playback control
		return ArchiveSubParams.Speed.ToString(CultureInfo.InvariantCulture);
	}

	public static readonly Double[] SupportedSpeeds = {1.0,2.0,3.0,4.0,5.0};
}

internal class RtspArchiveClient : ArchiveSession
{
	public RtspArchiveClient(StreamRequest request, 
		ITcpClientFactory tcpClientFactory, 
		DateTime startTime, 
		DateTime endTime, 
		String speed = "1.000",
		String options = null) 
		: base(request, 
		tcpClientFactory, 
		startTime, 
		endTime,
		speed,
		options,
		null)
	{

	}

	protected override RtspStreamInfo CreateRtspStreamInfo(VideoStreamFormats videoFormat)
	{
		// The switch reads StreamOptions2.VideoFormat, not the videoFormat parameter.
		switch (StreamOptions2.VideoFormat)
		{
			case VideoStreamFormats.H264:
				// This pattern picks the H264 video media line from the SDP, with optional spaces
				// around "=".
				return new H264StreamInfo("m\\s?=\\s?video.*?H264");
			case VideoStreamFormats.Mpeg4:
				return new Mpeg4StreamInfo();
			case VideoStreamFormats.MJPEG:
				return new MjpegStreamInfo();
			case VideoStreamFormats.H265:
				return new H265StreamInfo();
			default:
				// Указывать новый тип потока в config, но по факту не иметь совместимого кода не должно быть никогда
				throw new ConnectionException("Не выбран видеоформат при попытке подключения RTSP {4A43C137-9023-441F-A54B-65ED93BA91A6}");
		}
	}

	protected override Boolean ParseScaleResponse(String infoHeaderResponse)
	{
		// Необходимо переопределить разбор ответа 200 OK в котором содержится значение Scale:
		// http://s2017-2.fruct.org/files/s2017-2__p093__pOruChNkOMxB.pdf
		// Common Interface of Samsung Network Video Products -> 2.3.2.3.1 Playback control
		Match match = InfoHeaderReadScaleRegex.Match(infoHeaderResponse);
		String readScaleString = match.Groups["scale"].Value;
		if (!String.IsNullOrEmpty(readScaleString))
		{
			// Only a non-empty Scale header replaces CurrentScale, so an absent header keeps the
			// previous value.
			CurrentScale = readScaleString;
		}

		return base.ParseScaleResponse(infoHeaderResponse);
	}

	/// <summary>
	/// This accepts "2", "1.5" or "1,5". A comma is kept as is, not normalized.
	/// </summary>
	private static readonly Regex InfoHeaderReadScaleRegex = new Regex("Scale:\\s?(?<scale>[0-9]([.,][0-9]+)?)", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
}

internal class MjpegLiveStream : MjpegHttpStreamBase
{
	public MjpegLiveStream(ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
		: base(conParams, subParams)
	{ }

	protected override String GetRequestPath()
	{
		return "/video?submenu=mjpg";
	}

	protected override void ProcessChunk(ByteDataChunk headerResponse, String statusLine, Dictionary<String, String> headers)
	{
		HeaderParser.ParseHeader(headerResponse, true, BOUNDARY);
	}
}

internal class Mpeg4LiveStream : BaseFrameProvider2
{
	private readonly HttpRequester _emptyCameraAuth = new HttpRequester(false);

	public Mpeg4LiveStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		// These connection types are listed in order.
		ConnectionsTypes = new List<ConnectionType>() { ConnectionType.MpegAuto, ConnectionType.STDHTTP, ConnectionType.HttpTunneling };
	}

	protected override String GetRequestPath()
	{
		return "/mpeg4/media.smp";
	}

	protected override Int32 GetRtspPort()
	{
		String result = CameraCommandSender.ExecuteGetRequest(_emptyCameraAuth, ConParams, "/cgi-bin/basic.cgi?msubmenu=ip&action=view");

		// When the port is not found, 554 is used and the false result is ignored.
		TryParseRtspPort(result, out int wnRtspPort);
		return wnRtspPort;
	}

	internal static Boolean TryParseRtspPort(string result, out int wnRtspPort)
	{
		System.Text.RegularExpressions.Match match_ = Regex.Match(result, @"rtsp_port:(?<rtspPort>\d+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		if (!match_.Success)
		{				
			// На случай если будет ошибка следует установить номер порта как стандартный - 554
			wnRtspPort = 554;
			return false;
		}
		// Digits too large for Int32 throw OverflowException.
		wnRtspPort = Int32.Parse(match_.Groups["rtspPort"].Value);
		return true;
	}
}
