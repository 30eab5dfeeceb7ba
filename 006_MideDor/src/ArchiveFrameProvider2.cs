/*
 * Wires archive playback for this device together. Records come from ArchiveRecordProvider, time
 * fragments come from ArchiveFragmentReader, and frames are decoded as local clips. Seeking is
 * reported as unsupported.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;

internal class ArchiveFrameProvider2 : ArchiveProviderBase
{
    /// <summary>
    /// Playback rate multipliers, from quarter speed up to double speed.
    /// </summary>
    public static readonly double[] SpeedSteps = new[] { 0.25, 0.5, 1.0, 2.0 };

    public ArchiveFrameProvider2(ConnectionParameters conParams, ArchiveSubStreamParameters subParams)
		: base(conParams, subParams)
    {
    }

    protected override bool SupportsSeeking()
    {
        return false;
    }

    public override ArchiveRecordProviderBase CreateRecordProvider()
    {
        return new ArchiveRecordProvider(conParams);
    }

    protected override ArchiveFragmentProviderBase GetArchivePuller()
    {
        return new ArchiveFragmentReader(conParams);
    }

    protected override EncoderSettings CreateAudioProvider()
    {
		return new NalUnitValidator(false);
    }

    protected override FrameDecoderResult DecodeFrame(IReferencedBytes bytes)
    {
        return FrameDecoderFactory.GetLocalClip(bytes);
    }
}
