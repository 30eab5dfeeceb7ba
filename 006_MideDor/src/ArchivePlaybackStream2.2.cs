/*
 * Plays back a recorded range over RTSP. The base stream asks for the URL, stream object, port and
 * speed through these overrides. This class answers them, using its own CameraApiClient both for
 * the device time zone and for the fragment list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

internal class ArchivePlaybackStream2 : ArchiveStreamBase
{
    private readonly CameraApiClient _cameraApiClient;
    public ArchivePlaybackStream2(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
		: base(conParams, archiveSubParams)
	{
		_cameraApiClient = new CameraApiClient(conParams);
	}

	public static readonly double[] ArchivePlaybackSpeeds = new double[] { 1, 2 };

    protected override string BuildUrl()
	{
		int channel = ConParams.ChannelNum;

		// ArchiveFrom is UTC and the URL wants device local time: 10:00:00 UTC on a UTC+3 device
		// gives time=13:00:00, and near midnight the date can move to the next day.
		DateTime fromArchTime = TimeZoneInfo.ConvertTimeFromUtc(
			ArchiveFrom, _cameraApiClient.GetDeviceTimeZone());

		string date = fromArchTime.ToString("yyyy-MM-dd");
		string time = fromArchTime.ToString("HH:mm:ss");

		// The length is in whole seconds with the fraction dropped, so a range from 10:00:00 to
		// 10:05:30.7 gives timelen=330.
		int timelen = (int)(ArchiveTo - ArchiveFrom).TotalSeconds;

		string url = string.Format("/chID={0}&date={1}&time={2}&timelen={3}&streamType=main",
								   channel, date, time, timelen);

		return url;
	}

	protected override RtspRequest CreateStream(ArchiveStreamSettings settings) 
	{
		return new RtspRequestBase(settings, DeviceConnector, 
			ArchiveFrom, ArchiveTo, StreamContext);
	}
    
	protected override List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
	{
		return _cameraApiClient.GetArchiveFragments(from, to);
	}

	protected override TimeSpan FrameInterval()
	{
		return TimeSpan.FromSeconds(1);
	}

	protected override int RtspPort()
	{
		return 554;
	}

	protected override string SpeedText()
	{
		return ArchiveSubParams.Speed.ToString(CultureInfo.InvariantCulture);
	}
}
