/*
 * Builds archive playback stream requests for one channel and supplies the base stream class with
 * fragment lookups, a one-second fragment duration, port 554 and protocol version "1.000". Each
 * instance owns its own ArchiveQuery, so it resolves the device time zone separately from other
 * instances.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.Config;

internal class ArchiveStreamSource : ArchiveStreamBase2
{
	private readonly global::Gardalor.RealTimeFrameProviding.ArchiveSubStreamParameters _archiveSubParams;
	private readonly ArchiveQuery _archiveQuery;
	public ArchiveStreamSource(global::Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, global::Gardalor.RealTimeFrameProviding.ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
	{
		_archiveSubParams = archiveSubParams;
		Logger2.VideoFormat = VideoStreamFormats.PlaybackMp4;
		_archiveQuery = new ArchiveQuery(conParams);
	}

	protected override string BuildRequestPath()
	{
		int channel = base.ConParams.ChannelNum;
		// Uses the device zone ArchiveQuery resolves, as the fragment search does.
		DateTime startTime = TimeZoneInfo.ConvertTimeFromUtc(_archiveSubParams.StartTime, _archiveQuery.DeviceTimeZone);
		string date = startTime.ToString("yyyy-MM-dd");
		string time = startTime.ToString("HH:mm:ss");
		// The request always asks for 86400 seconds from the start. For example, a StartTime of
		// 21:30 UTC on a +03:00 device gives time=00:30:00 with the following day's date.
		string path = $"/{channel}/date={date}&time={time}&timelen={86400}";
		return path;
	}

	protected override List<ArchiveFragment> GetArchiveFragments(DateTime startUtc, DateTime endUtc)
	{
		return _archiveQuery.GetArchiveFragments(startUtc, endUtc);
	}

	protected override TimeSpan GetFragmentDuration()
	{
		return TimeSpan.FromSeconds(1.0);
	}

	protected override int GetPort()
	{
		return 554;
	}

	protected override string GetProtocolVersion()
	{
		return "1.000";
	}
}
