/*
 * Plays recorded video over RTSP, taking fragment lists from ArchiveFragmentLoader2 and the video
 * format and RTSP port from CameraConfigReader. Every reload re-reads the format. Each reload
 * after the first restarts playback from the frame time reached so far. The media path and the
 * PLAY request carry the start time, and the speed is always 1.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;

class RtspArchiveStream : ArchiveFrameSourceBase
{
	readonly ArchiveFragmentLoader2 _client;
	readonly CameraConfigReader _versionDetector;
	/// <summary>
	/// This stays false until the first ReloadState completes, so only later reloads move the start
	/// point to the last played frame time.
	/// </summary>
	bool _initialised;
	
	
	public RtspArchiveStream(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
	{
		_client = new ArchiveFragmentLoader2(conParams);
		_versionDetector = new CameraConfigReader(conParams);
		
		StreamOptions4.ConnectionOrder = default(RtspProtocolConnectionOrder);
	}
	
	
	protected override void ReloadState()
	{
		StreamOptions4.VideoFormat = _versionDetector.GetCurrentVideoFormat();
		// An unknown format stops the reload with a ConnectionException before any state changes.
		if (StreamOptions4.VideoFormat == VideoStreamFormats.Unknown) throw new Basic.Exceptions.ConnectionException("Не определён текущий формат видео");
		
		// The frame time is captured before base.ReloadState so that the resume below uses the
		// position reached before this reload.
		DateTime endTime = CurrentFrameTime;
		
		base.ReloadState();
		
		if (_initialised)
		{
			ActualStartTime = endTime;
			// The fragment index is reset and past fragments are recounted against the new start
			// time, then the frame clock is moved to that start.
			FragmentIndex = 0;
			CountPastFragments();
			CurrentFrameTime = ActualStartTime;
		}
		
		_initialised = true;
	}
	
	protected override string GetMediaPath()
	{
		// Example: with sound on and a start of 1000000 Unix seconds, the path is
		// /playback/video1&audio&timestamp=1000000.
		string additionalInformation = conParams.IsSoundOn ? "&audio" : "";
		
		string query = "/playback/video1" + additionalInformation
			+ "&timestamp=" + UnixTimeConverter.ToUnixSecondsUInt32(ActualStartTime);
		
		return query;
	}
	
	protected override RtspConnectionBase CreateTcpTransport(ArchiveStreamSettings settings)
	{
		return new RtspPlayRequest(settings, tcpClientFactory, ActualStartTime, ActualEndTime, ScaleText, null, null);
	}
	
	protected override List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
	{
		return _client.QueryArchiveFragments(from, to);
	}
	
	protected override int GetTcpPort()
	{
		return _versionDetector.GetRtspPort();
	}
	
	/// <returns>1 sec.</returns>
	protected override TimeSpan GetFrameDuration()
	{
		return new TimeSpan(0, 0, 1);
	}
	
	protected string GetChannelId()
	{
		return "1";
	}
	
	/// <summary>The only speed offered (ScaleFactors).</summary>
	protected override string GetScale()
	{
		return "1";
	}
	
	public static readonly double[] ScaleFactors = new double[] { 1d };
}
