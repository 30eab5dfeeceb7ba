/*
 * Builds the archive playback URL for a day-archive stream. It turns the UTC start into the
 * device's local date and time, using the time zone from ArchiveQuery, and sends the span length
 * in seconds.
 */
using System;
using System.ServiceModel.Channels;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Archive;
using Gardalor.IpDevices.CamerasManager;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

internal class TimezoneArchiveStream : DayArchiveStream
{
	public TimezoneArchiveStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.ArchiveSubStreamParameters archiveSubParams)
		: base(conParams, archiveSubParams)
	{
	}

	protected override string GetMediaPath()
	{
		TimeZoneInfo deviceTimeZone = ArchiveQuery.GetDeviceTimeZoneInfo();

		// The local date can differ from the UTC one: 23:30 UTC on a UTC+2 device becomes 01:30 on
		// the next day.
		DateTime fromDevTime = 
			TimeZoneInfo.ConvertTimeFromUtc(ActualStartTime, deviceTimeZone);

		TimeSpan interval = ActualEndTime - ActualStartTime;

		// The span is truncated to whole seconds, so a 90.9-second span gives timelen=90.
		int len = (int)interval.TotalSeconds;

		string date = fromDevTime.ToString("yyyy-MM-dd");
		string time = fromDevTime.ToString("HH:mm:ss");

		string url = string.Format("/chID={0}&date={1}&time={2}&timelen={3}&streamType=main", ConParams.ChannelNum, date, time, len);

		return url;
	}
}
