internal class BDSeriesArchiveSourceManager : ArchiveSubStreamBase
{
    /// <summary>
    /// These are the playback rates offered for this series, as multiples of normal speed.
    /// </summary>
    public static readonly double[] PlaybackSpeeds = { 0.25, 0.5, 1, 2 };

    public BDSeriesArchiveSourceManager(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.ArchiveSubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool SupportsArchive()
    {
        return true;
    }

    public override ArchiveRecordsProviderBase CreateArchiveSearch()
    {
        // Searches and file listings both use the same storagemanagement list request, made
        // through ArchiveFileListReader.
        return new BewardArchiveSearch(conParams);
    }

    protected override ArchiveProviderBase CreateFileListProvider()
    {
        return new BewardArchiveProvider(conParams);
    }

    protected override CameraSettings CreateSourceReader()
    {
        return new NalUnitValidator(false);
    }

    protected override FrameBase CreateFrame(Gardalor.IReferencedBytes videoSource)
    {
        return FrameDecoderFactory.CreateFrame(videoSource);
    }
}
