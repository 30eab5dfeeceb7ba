/*
 * Ties the archive sub-stream to this device's parts. It builds its records provider and fragments
 * provider from the shared connection parameters and reports that playback is not supported.
 */
using Gardalor.RealTimeFrameProviding;

class ArchiveSubStream : ArchiveSubStreamBase
{
	public ArchiveSubStream(
		ConnectionParameters conParams,
		ArchiveSubStreamParameters subParams) : base(conParams, subParams)
	{
	}

	protected override bool SupportsPlayback()
	{
		return false;
	}

	public override ArchiveRecordsProviderBase CreateRecordsProvider()
	{
		// Each call builds a new provider, and each provider constructor opens its own new archive
		// client.
		return new ArchiveRecordsProvider(conParams);
	}

	protected override ArchiveProviderBase CreateFragmentsProvider()
	{
		return new ArchiveFragmentsProvider3(conParams);
	}

	protected override CameraSettings CreateFrameSource()
	{
		return new NalUnitValidator(false);
	}
	protected override FrameBase _ZBl9RQ0GAYH84Dw2wO4Qdml5ds(Gardalor.IReferencedBytes bytes)
	{
		return FrameFactory._HrmD83M9iZ3cCO0xdwEDQWg3y8k(bytes);
	}

	public static readonly double[] PlaybackSpeeds = new[]
	{
		0.25,
		0.5,
		1,
		2
	};
}
