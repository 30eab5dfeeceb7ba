using System;
using System.Collections.Generic;
using System.Globalization;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The Samsung WiseNet cameras' archive (CameraPlugin.cs's Archive stream): the camera's "/recording/play.smp" RTSP
/// session on port 554, played from the asked time at the asked speed (the base's PLAY with Range and Scale), the
/// recorded fragments from SamsungArchiveClient (the camera's stw-cgi recording timeline), as the out FramesProvider.cs
/// plays the same camera's archive.
/// </summary>
internal class ArchiveStream3 : ArchiveFrameSourceBase
{
	/// <summary>The speeds the camera plays its recordings at (FramesProvider.cs's list).</summary>
	public static readonly double[] PlaybackSpeeds = { 1.0, 2.0, 3.0, 4.0, 5.0 };

	private SamsungArchiveClient _archiveClient;

	public ArchiveStream3(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
	{
		_archiveClient = new SamsungArchiveClient(conParams);
	}

	protected override void ReloadState()
	{
		// The camera's archive session is asked without a codec, so the recorded profile's format is read first.
		StreamOptions4.VideoFormat = _archiveClient.GetCurrentVideoStreamFormat();
		base.ReloadState();
	}

	protected override string GetMediaPath() => "/recording/play.smp";

	protected override int GetTcpPort() => 554;

	protected override List<ArchiveFragment> GetArchiveFragments(DateTime startTime, DateTime endTime)
	{
		return (_archiveClient ?? (_archiveClient = new SamsungArchiveClient(conParams))).GetArchiveFragments(startTime, endTime);
	}

	protected override TimeSpan GetFrameDuration() => TimeSpan.FromSeconds(1);

	protected override string GetScale() => ArchiveSubParams.Speed.ToString(CultureInfo.InvariantCulture);
}
