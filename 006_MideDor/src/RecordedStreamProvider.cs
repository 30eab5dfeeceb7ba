/*
 * Base for playing back recordings stored on the camera over RTSP and RTP. It fixes the port at
 * 554, polling at one second and normal speed, and builds an ArchiveFrameSource from the base
 * class's live resolution, frame rate and playback position. Subclasses supply the archive
 * fragments for a time range.
 */
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Basic.Protocols.RtspRtp.Rtsp;
using System;
using Gardalor.Config;
using Basic.Protocols.RtspRtp;
using Basic.Protocols.RtspRtp.Sdp;

public abstract class RecordedStreamProvider : RealTimeStreamBase
{
	const string DefaultRecordMediaPath = "/media/record1";

	protected abstract override System.Collections.Generic.List<ArchiveFragment> GetArchiveFragments(
		DateTime startTimeUtc, DateTime endTimeUtc
	);

	protected RecordedStreamProvider(
		ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams
	) : base(conParams, archiveSubParams)
	{
		// Assigned through the type, so it affects every PlayerRegistry user and not only this
		// instance.
		PlayerRegistry.VideoFormat = VideoStreamFormats.H264;
	}

	protected override int GetRtspPort()
	{
		return 554;
	}

	protected override string GetMediaPath()
	{
		string m;
		// When the lookup fails, playback falls back to DefaultRecordMediaPath with a warning.
		if (MediaPathResolver.TryGetMediaPath(this.conParams, out m))
		{
			return m;
		}

		Logger.Warning(
			"Unable to get media path from camera. Trying to connect to "
			+ DefaultRecordMediaPath
		);
		return DefaultRecordMediaPath;
	}

	protected override TimeSpan GetPollInterval()
	{
		//Some cameras return wrong frame position with smaller value
		return TimeSpan.FromSeconds(1);
	}

	protected override string GetPlaybackSpeed()
	{
		return "1.000000";
	}

	protected override FrameProviderBase CreateFrameProvider(RtspSessionOwner streamAttributes)
	{
		// The camera's archive video format is written into streamAttributes before the frame
		// source is built from them.
		var format = VideoFormatProvider.GetArchiveVideoFormat(base.ConParams);

		AbstractMsAdditionalVideoParams adAttr =
			new ArchiveSessionOptions(LiveStreamResolution, LiveStreamFrameRate);

		streamAttributes.VideoFormat = format;
		var res = new ArchiveFrameSource
		(
			streamAttributes, RtspSession,
			LiveStreamResolution, LiveStreamFrameRate, PlaybackPosition, null,
			adAttr
		);

		return res;
	}

	protected override NetworkStreamType GetNetworkStreamType()
	{
		return NetworkStreamType.RtspAndRtp;
	}
}
