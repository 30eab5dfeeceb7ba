/*
 * Plays back recorded video over RTSP on port 554. It builds a playback URL from the requested
 * start and end times and creates the play request. Archive fragments are looked up through this
 * object's own MediaFileFinder.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

internal class DynacolorPlaybackStream : ArchiveStreamProviderBase
{
	readonly MediaFileFinder mediaFileFinder;

	public DynacolorPlaybackStream(
		ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
		: base(conParams, archiveSubParams)
	{
		mediaFileFinder =
			new MediaFileFinder(conParams);

		// This assigns a static member, so the setting is shared beyond this instance.
		DynacolorStreamConfig.VideoFormat = Gardalor.Config.VideoStreamFormats.H264;
	}

	protected override String BuildUrl()
	{
		// Both times are converted to local time before formatting, so the URL carries local clock
		// time, not UTC.
		var from = FormatPlaybackTime(StartTime.ToLocalTime());
		var to = FormatPlaybackTime(EndTime.ToLocalTime());

		var chan = ConParams.ChannelNum == 0 ? 1 : ConParams.ChannelNum;

		String url = String.Format("/cam/playback?channel={0}&starttime={1}&endtime={2}", chan, from, to);
		return url;
	}

	/// <summary>
	/// The fields are joined with underscores and are not zero-padded, so a time of 9:05:03 ends in
	/// _9_5_3.
	/// </summary>
	String FormatPlaybackTime(DateTime time)
	{
		return String.Format("{0}_{1}_{2}_{3}_{4}_{5}",
			time.Year,
			time.Month,
			time.Day,
			time.Hour,
			time.Minute,
			time.Second
		);
	}

	protected override ArchiveRtspParameters CreatePlayRequest(FrameSink sStream)
	{
		return new MelnonexRtspPlayRequest(sStream,
			StreamUrl, StartTime, EndTime, ArchiveParams, null);
	}

	protected override Int32 RtspPort()
	{
		return 554;
	}

	protected override List<ArchiveFragment> FindArchiveFragments(DateTime from, DateTime to)
	{
		return mediaFileFinder.FindArchiveFragments(from, to);
	}

	protected override TimeSpan TimeZoneOffset()
	{
		return TimeSpan.Zero;
	}

	protected override String ProtocolVersion()
	{
		return "1.000";
	}
}
