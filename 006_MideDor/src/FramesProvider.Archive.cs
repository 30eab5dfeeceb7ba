// The Samsung WiseNet archive (ArchivePlaybackStream2, RtspArchiveClient), its names mapped to the built classes doing
// that work by the aliases below.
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
using ArchiveSubStreamBase = ArchiveFrameSourceBase;
using ArchiveSession = RtspPlayRequest;
using PlaybackRtspSession = RtspPlayRequest;
using FragmentSource = RtspConnectionBase;
using RtspStreamInfo = SdpTrackParser;
using H264StreamInfo = H264SdpMediaParser;
using Mpeg4StreamInfo = Mpeg4FormatHandler;
using MjpegStreamInfo = JpegFormatHandler;
using H265StreamInfo = HevcFormatHandler;

internal class ArchivePlaybackStream2 : ArchiveSubStreamBase
{
	private readonly SamsungArchiveClient _archiveInfoProvider;

	public ArchivePlaybackStream2(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
	{
		_archiveInfoProvider = new SamsungArchiveClient(conParams);
		StreamOptions4.ConnectionOrder = RtspProtocolConnectionOrder.OnlyTCP;
	}

	protected override Boolean OpenStream(System.Threading.CancellationToken token)
	{
		// Для камер Samsung в запросе RTSP, для архивных сессий, нельзя указывать кодировку
		StreamOptions4.VideoFormat = _archiveInfoProvider.GetCurrentVideoStreamFormat();

		Boolean result = base.OpenStream(token);

		// Необходимо получить актуальное значение Scale:
		// http://s2017-2.fruct.org/files/s2017-2__p093__pOruChNkOMxB.pdf
		// Common Interface of Samsung Network Video Products -> 2.3.2.3.1 Playback control
		PlaybackRtspSession rtspClient = transport as PlaybackRtspSession;
		// The session must be a PlaybackRtspSession to read the reported speed. Otherwise
		// connecting fails rather than showing a stream that cannot be read.
		if (rtspClient == null)
		{
			// При таком маловероятном событии показывать, что подключились, так как мы не знаем, как будем читать данные - неправильно.
			throw new NoNullAllowedException("Не удалось преобразовать тип Rtsp-клиента");
		}
		// The speed the camera reported replaces the requested one, so GetSpeedString sends the
		// value the camera actually accepted.
		ArchiveSubParams.Speed = rtspClient.ScaleValue();
		
		return result;			
	}

	protected override String GetMediaPath()
	{
		return "/recording/play.smp";
	}

	protected override FragmentSource CreateTcpTransport(StreamRequest request)
	{
		return new RtspArchiveClient(request, tcpClientFactory, ActualStartTime, ActualEndTime, ScaleText, null);
	}

	protected override List<ArchiveFragment> GetArchiveFragments(DateTime startDate, DateTime endDate)
	{
		return _archiveInfoProvider.GetArchiveFragments(startDate, endDate);
	}

	protected override int GetTcpPort()
	{
		return 554;
	}

	protected TimeSpan GetTimeZoneOffset()
	{
		// Zero, because archive times are already converted to UTC with the camera's own zone.
		return TimeSpan.Zero;
	}

	protected override String GetScale()
	{
		// Данный метод переопределен, чтобы получить актуальное значение,
		// посылаемое на камеру, после обработки ответа камеры http://s2017-2.fruct.org/files/s2017-2__p093__pOruChNkOMxB.pdf
		// Common Interface of Samsung Network Video Products -> 2.3.2.3.1 Playback control
		return ArchiveSubParams.Speed.ToString(CultureInfo.InvariantCulture);
	}

	protected override TimeSpan GetFrameDuration() => TimeSpan.FromSeconds(1);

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
		switch (ConnectionParams.VideoFormat)
		{
			case VideoStreamFormats.H264:
				// This pattern picks the H264 video media line from the SDP, with optional spaces
				// around "=".
				return new H264StreamInfo("m\\s?=\\s?video.*?H264", ConnectionParams.UseNalUnitValidation);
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

	protected override Boolean ParsePlayResponse(String infoHeaderResponse)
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
			ScaleText = readScaleString;
		}

		return base.ParsePlayResponse(infoHeaderResponse);
	}

	/// <summary>
	/// This accepts "2", "1.5" or "1,5". A comma is kept as is, not normalized.
	/// </summary>
	private static readonly Regex InfoHeaderReadScaleRegex = new Regex("Scale:\\s?(?<scale>[0-9]([.,][0-9]+)?)", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
}
