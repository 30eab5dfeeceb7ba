/*
 * Plays back one channel of a PSIA device's archive on top of ArchiveFrameProvider, supplying the
 * RTSP port, playback URI, speed string, fragment list and refresh timeout that the base class
 * asks for. InitializeArchive resolves the archive track through PsiaClient and creates the
 * PsiaArchiveSearch before delegating to the base. The other overrides depend on it having run,
 * because until then archiveChannel and _psiaApi are null. Factory methods let a subclass supply
 * its own client and search.
 */
using System;
using System.Globalization;

using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.Config;

/// <summary>
/// Читает архивный поток устройств, поддерживающих 
/// API "PSIA-2.0".
/// </summary>
public class PsiaArchiveFrameProvider : ArchiveFrameProvider
{
	private const int DefaultRefreshPeriodSec = 2;
	
	protected ArchiveTrack archiveChannel;
	private int _chnlNo;
	private PsiaArchiveSearch _psiaApi;

	public PsiaArchiveFrameProvider(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
		: base(conParams, archiveSubParams)
	{
		// The chained assignment sets both the sub-stream format and StreamOptions2.VideoFormat to
		// MPEG4.
		subParams.StreamFormat = StreamOptions2.VideoFormat = VideoStreamFormats.MPEG4;
	}

	protected override bool InitializeArchive()
	{
		// ChannelNum 0 is treated as channel 1, because GetArchiveChannel takes a 1-based ordinal.
		_chnlNo = conParams.ChannelNum;
		if (_chnlNo == 0)
		{
			++_chnlNo;
		}

		var psiaApi = CreateClient();
		// Throws when no matching track exists, so initialization stops before the base class
		// runs.
		archiveChannel = psiaApi.GetArchiveChannel(_chnlNo);
		_psiaApi = CreateArchiveSearch();
		return base.InitializeArchive();
	}

	/// <summary>
	/// Получает API по работе с psia-устройством.
	/// </summary>
	/// <returns>PSIA-совместимое АPI.</returns>
	protected virtual PsiaClient CreateClient()
	{
		return new PsiaClient(conParams);
	}

	protected virtual PsiaArchiveSearch CreateArchiveSearch()
	{
		return new PsiaArchiveSearch(conParams);
	}

	protected override int GetRtspPort()
	{
		return archiveChannel.RtspPort;
	}

	protected override string BuildPlaybackUri()
	{
		string channelStr = archiveChannel.StreamPath;
		// Appends the requested range, converted to local time and written in the
		// yyyyMMddTHHmmss.ffffZ pattern, to the track's StreamPath.
		channelStr = channelStr + "?starttime=" + ConvStartTime.ToLocalTime().ToString("yyyyMMddTHHmmss.ffffZ")+ "&endtime=" + ConvEndTime.ToLocalTime().ToString("yyyyMMddTHHmmss.ffffZ");
		return channelStr;
	}

	/// <summary>
	/// Создает сессию чтения архива.
	/// </summary>
	/// <param name="request">Запрос архивного потока.</param>
	/// <returns>Источник архивных фрагментов.</returns>
	protected override FragmentSource CreateFragmentSource(StreamRequest request)
	{
		return new ArchiveSession(request, SessionParams, ConvStartTime.ToLocalTime(), ConvEndTime.ToLocalTime(), SessionMode, null, null);
	}

	/// <summary>
	/// Получает значение скорости.
	/// </summary>
	/// <returns>Коэффициэнт скорости.</returns>
	protected override string GetSpeedParameter()
	{
		return GetPsiaSpeed(ArchiveSubParams.Speed);
	}

	protected override System.Collections.Generic.List<ArchiveFragment> GetArchiveFragments(DateTime start, DateTime end)
	{
		return _psiaApi.SearchArchiveFragments(archiveChannel.Id, start, end, null);
	}

	protected override TimeSpan GetTimeout()
	{
		// The refresh timeout is fixed at 2 seconds.
		return new TimeSpan(0, 0, DefaultRefreshPeriodSec);
	}

	/// <summary>
	/// Подбирает ближайшую поддерживаемую скорость воспроизведения
	/// с учетом направления.
	/// </summary>
	private string GetPsiaSpeed(double speed)
	{
		// Picks the nearest entry of PlaybackSpeeds; only a strictly smaller difference replaces
		// the current pick, so on a tie the earlier, slower speed wins. For example, 3 is 1 away
		// from both 2 and 4 and gives "2.00", or "-2.00" when Forward is false.
		int nearestIndex = 0;
		double minDiff = Math.Abs(speed - PlaybackSpeeds[nearestIndex]);
		for (int i = 1; i < PlaybackSpeeds.Length; i++)
		{
			double diff = Math.Abs(speed - PlaybackSpeeds[i]);
			if (diff < minDiff)
			{
				minDiff = diff;
				nearestIndex = i;
			}
		}

		double result = PlaybackSpeeds[nearestIndex];
		if (ArchiveSubParams.Forward == false)
		{
			result *= -1;
		}

		// en-US formatting keeps the dot as the decimal separator whatever the current culture is.
		return result.ToString("F2", new CultureInfo("en-US"));
	}

	/// <summary>
	/// Sorted in ascending order, which is why ties in GetPsiaSpeed resolve to the slower speed.
	/// </summary>
	public static readonly double[] PlaybackSpeeds = new double[] { 0.25, 0.5, 1, 2, 4 };
}
