/*
 * Base for archive RTSP streams. Derived classes supply the fragment lists, and this class fixes
 * the port, the playback scale, a one-second frame duration and a video-only stream type, then
 * builds the TCP play request for ActualStartTime to ActualEndTime. The media path is asked from
 * the camera through CameraMedia, with a fixed path used when that fails.
 */
using Gardalor.Config;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.RtspRtp.Rtsp;
using System;
using System.Collections.Generic;

public abstract class ArchiveStreamBase4 : ArchiveFrameSourceBase
{
	#region Methods
	#region Protected override
	protected abstract override List<ArchiveFragment> GetArchiveFragments(DateTime startTimeUtc, DateTime endTimeUtc);

	protected override int GetTcpPort()
	{
		// 554 is the standard RTSP port.
		return 554;
	}
	
	protected override string GetMediaPath()
	{
		string mediaPath;
		if (CameraMedia.TryGetMediaPath(conParams, out mediaPath))
		{
			return mediaPath;
		}

		Logger.
            LogError("Unable to get media path from camera. Trying to connect to /media/record1");

		return DefaultMediaPath;
	}

	protected override TimeSpan GetFrameDuration()
	{
		return TimeSpan.FromSeconds(1);
	}

	protected override string GetScale()
	{
		// A scale of 1 asks for normal playback speed.
		return "1.000000";
	}

	protected override RtspConnectionBase CreateTcpTransport(RtspStreamSettings settings)
	{
		VideoStreamFormats videoFormat = ArchiveHelper.GetArchiveVideoFormat(base.ConParams);
		ClockRange nlsParams = new ClockRange(ActualStartTime, 
            ActualEndTime);

		settings.VideoFormat = videoFormat;
		return new RtspPlayRequest(
            settings, tcpClientFactory, ActualStartTime, 
            ActualEndTime, ScaleText, 
            null, nlsParams);
	}

    protected override NetworkStreamType GetStreamType()
    {
        return NetworkStreamType.VideoOnly;
    }

	#endregion

	protected ArchiveStreamBase4(
        ConnectionParameters conParams, 
        ArchiveSubStreamParameters archiveSubParams)
		: base(conParams, archiveSubParams)
	{
		// This sets the default on the stream options, while CreateTcpTransport sets the request
		// settings' format from ArchiveHelper.
		this.StreamOptions4.VideoFormat = VideoStreamFormats.Jpeg;
	}

	#endregion

	#region Fields
	private const string DefaultMediaPath = "/media/record1";
	#endregion
}
