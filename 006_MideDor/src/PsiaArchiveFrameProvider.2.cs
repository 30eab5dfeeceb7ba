/*
 * Plays back a PSIA device's archive for one channel. Initialize resolves the channel's track
 * through a PsiaClient and builds a PsiaArchiveSearcher for it. The track then supplies the RTSP
 * port and path, and the searcher supplies the fragment list. Playback speed is snapped to the
 * nearest supported scale and given a sign by direction.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;

public class PsiaArchiveFrameProvider : ArchiveFrameProviderBase
{
	private const int NumberOfRetryOnError = 2;
	private int _channelNum;
	protected PsiaClient channelSession;
	private PsiaArchiveSearcher _downloader;
	protected Track trackInfo;

	public PsiaArchiveFrameProvider(ConnectionParameters conParams,
		ArchiveSubStreamParameters archiveSubParams)
		: base(conParams, archiveSubParams)
	{
		// The stream is always declared MPEG-4, and the value is written to both the sub-stream
		// parameters and the feature flags.
		subParams.StreamFormat = FeatureFlags.VideoFormat = VideoStreamFormats.MPEG4;
	}

	/// <summary>
	/// Must finish before GetTrackNumber, BuildSearchUrl or DownloadArchiveList run, since they
	/// read trackInfo and _downloader, which are set here.
	/// </summary>
	protected override bool Initialize()
	{
		_channelNum = conParams.ChannelNum;

		// Если указан 0 канал - устанавливаем 1й (первый)...
		if (_channelNum == 0)
			_channelNum++;

		channelSession = GetPristavkaInfo();
		trackInfo = channelSession.GetTrackByChannel(_channelNum);

		_downloader = CreateArchiveSearcher(trackInfo.TrackId);

		return base.Initialize();
	}

	protected virtual PsiaClient GetPristavkaInfo()
	{
		return new PsiaClient(conParams);
	}

	/// <summary>
	/// The null check lets Release run more than once, or after an Initialize that failed before
	/// the session was created.
	/// </summary>
	protected override void Release()
	{
		base.Release();
		if (channelSession != null)
		{
			channelSession.Clear();
			channelSession = null;
		}
	}

	protected override int GetTrackNumber()
	{
		// Use the track resolved for _channelNum in Initialize.
		var chInfo = trackInfo;
		return chInfo.Port;
	}

	protected override string BuildSearchUrl()
	{
		string url = trackInfo.Path;

		// Times go out as local clock time with four fractional digits and a literal Z, so
		// 10:05:30.5 local becomes 100530.5000Z after the date.
		url += "?starttime=" + beginTime.ToLocalTime().ToString("yyyyMMddTHHmmss.ffffZ") +
		       "&endtime=" + endTime.ToLocalTime().ToString("yyyyMMddTHHmmss.ffffZ");

		return url;
	}

	protected override ArchiveReaderBase CreateRtspRtpClient(ArchiveRequestParameters config)
	{
		return new ArchiveFrameRequest(config, loggingFolder, beginTime.ToLocalTime(),
			endTime.ToLocalTime(), archSubParams, null, null);
	}

	protected virtual PsiaArchiveSearcher CreateArchiveSearcher(string channelId)
	{
		return new PsiaArchiveSearcher(conParams, channelId);
	}

	protected override string GetSpeedCommand()
	{
		return GetClosestScaleFactorTo(ArchiveSubParams.Speed);
	}

	// Скорости изменения воспроизведения, поддерживаемые синхронизирующими серверами
	// в порядке увеличения
	public static readonly double[] SpeedSteps = { 0.25, 0.5, 1, 2, 4 };

	/// <summary>
	/// Ties keep the lower step because only a strictly smaller distance replaces the best one: 3
	/// maps to 2, 0.3 to 0.25, and anything above 4 to 4. Reverse playback negates the result, so 2
	/// backwards gives -2.00, and en-US fixes the decimal point.
	/// </summary>
	private string GetClosestScaleFactorTo(double desired)
	{
		var indexOfClosest = 0;

		var minAbsoluteDifference = Math.Abs(desired - SpeedSteps[indexOfClosest]);

		for (var i = 1; i < SpeedSteps.Length; i++)
		{
			var distanceToI = Math.Abs(desired - SpeedSteps[i]);

			if (distanceToI < minAbsoluteDifference)
			{
				minAbsoluteDifference = distanceToI;
				indexOfClosest = i;
			}
		}

		var scale = SpeedSteps[indexOfClosest];
		if (ArchiveSubParams.Forward == false)
			scale *= -1;

		return scale.ToString("F2", new System.Globalization.CultureInfo("en-US"));
	}

	protected override List<ArchiveFragment> DownloadArchiveList(DateTime from, DateTime till)
	{
		return _downloader.DownloadArchiveList(from, till, null);
	}

	protected override TimeSpan GetRequestTimeout()
	{
		return new TimeSpan(0, 0, 2);
	}
}
