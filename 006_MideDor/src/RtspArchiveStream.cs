using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;

/// <summary>
/// Plays archive from currentStartTime over RTSP on channel 1, one fixed playback path.
/// </summary>
class RtspArchiveStream : ArchiveStreamBase2
{
	readonly ArchiveFragmentLoader2 _client;
	readonly CameraConfigReader _versionDetector;
	bool _initialised;
	
	
	public RtspArchiveStream(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
	{
		_client = new ArchiveFragmentLoader2(conParams);
		_versionDetector = new CameraConfigReader(conParams);
		
		StreamOptions4.SetConnectionOrder(default(RtspProtocolConnectionOrder));
	}
	
	
	protected override void OnStreamStarting()
	{
		StreamOptions4.VideoFormat = _versionDetector.GetCurrentVideoFormat();
		// Playback needs a known format, so start fails rather than guessing one.
		if (StreamOptions4.VideoFormat == VideoStreamFormats.Unknown) throw new Basic.Exceptions.ConnectionException("Не определён текущий формат видео");
		
		// Captured before the base start so a restart can resume from where the previous run
		// ended.
		DateTime endTime = currentEndTime;
		
		base.OnStreamStarting();
		
		// On every start after the first, playback restarts at the old end time and the end time
		// is reset to that start.
		if (_initialised)
		{
			currentStartTime = endTime;
			base.GeneralInit();
			currentEndTime = currentStartTime;
		}
		
		_initialised = true;
	}
	
	protected override string GetQueryString()
	{
		// The audio flag is appended only when sound is on.
		string additionalInformation = conParams.IsSoundOn ? "&audio" : "";
		
		string query = "/playback/video1" + additionalInformation
			+ "&timestamp=" + TimeConverter.ConvertToMacroscopUtcTime(currentStartTime);
		
		return query;
	}
	
	protected override RtspRequest CreateSource(ArchiveStreamSettings settings)
	{
		return new ArchivePlaybackRequest(settings, DeviceConnector, currentStartTime, _uri, _sessionType, null, null);
	}
	
	protected override List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
	{
		return _client.QueryArchiveFragments(from, to);
	}
	
	protected override int GetRtspPort()
	{
		return _versionDetector.GetRtspPort();
	}
	
	/// <returns>1 sec.</returns>
	protected override TimeSpan GetPollInterval()
	{
		return new TimeSpan(0, 0, 1);
	}
	
	protected override string GetChannelId()
	{
		return "1";
	}
	
	/// <summary>
	/// Only normal speed is offered.
	/// </summary>
	public static readonly double[] ScaleFactors = new double[] { 1d };
}
