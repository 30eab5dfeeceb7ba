/*
 * Plays back recorded video from the camera over RTSP, starting at a Unix timestamp placed in the
 * playback path. Before each connection it reads the current video format. On reconnects it seeks
 * to the last frame time so playback resumes where it stopped. Fragment lists come from the
 * reader, and the RTSP port comes from the settings client.
 */
using Gardalor.IpDevices.Storage.Archive;
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.RealTimeFrameProviding;

using _Log = Gardalor.StartupModule.Logging.Log;


class ArchivePlaybackStream : RealTimeStreamBase
{
	private readonly ArchiveFragmentReader2 _fragmentReader;

	private readonly CameraSettingsClient _settingsClient;


	private bool _isReconnect;

	public ArchivePlaybackStream(
		ConnectionParameters conParams, 
		ArchiveSubStreamParameters archiveSubParams)
		: base(conParams, archiveSubParams)
	{
		_fragmentReader = new ArchiveFragmentReader2(conParams);

		_settingsClient = new CameraSettingsClient(conParams);

		// Sets UDP as the first RTSP transport tried for this player.
		PlayerRegistry.SetRtspProtocolConnectionOrder(Basic.Protocols.RtspRtp.Rtsp.RtspProtocolConnectionOrder.UdpFirst);
	}

	

	protected override void PrepareConnection()
	{
		PlayerRegistry.VideoFormat = _settingsClient.GetCurrentVideoFormat();

		// A NotSpecified format stops the connection attempt with a ConnectionException before the
		// base preparation runs.
		if (PlayerRegistry.VideoFormat == Gardalor.Config.VideoStreamFormats.NotSpecified)
			throw new Basic.Exceptions.ConnectionException("Not defined current video format");

		// This is captured before the base preparation so the position reached before a reconnect
		// is kept; the first call skips the seek because the flag is still false.
		var dtOld = _lastFrameTime;

		base.PrepareConnection();

		if (_isReconnect)
		{
			_startTime = dtOld;
			base.SeekToStartTime();
			_lastFrameTime = _startTime;
		}

		_isReconnect = true;
	}

	protected override string GetPlaybackPath()
	{
		string audioData = conParams.IsSoundOn ? "&audio" : "";

		// Example: sound on and a start 1000 s after the epoch give
		// "/playback/video1&audio&timestamp=1000".
		string rtspCommand = "/playback/video1" + audioData + "&timestamp=" + UnixTimeConverter.ToUnixSecondsUInt32(_startTime).ToString();
		return rtspCommand;
	}

	protected override FrameSourceBase CreateRequest(RtspSessionOwner owner)
	{
		return new ArchiveFrameSource(owner, _rtspConnection, _startTime, _stopTime, _frameReceiver);
	}

	protected override List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
	{
        return _fragmentReader.GetArchiveFragments(from, to);
	}

	protected override int GetRtspPort()
	{
		return _settingsClient.GetRtspPort();
	}

	protected override TimeSpan GetSegmentInterval()
	{
		return TimeSpan.FromSeconds(1);
	}

	/// <summary>
	/// Only normal speed is listed.
	/// </summary>
	public static readonly double[] DefaultSpeeds = new[] { 1d };

	protected override string GetChannelId()
	{
		return "1";
	}
}
