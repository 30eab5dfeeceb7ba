// Joined to 003's built SD-card archive bases (as VideoProfileProvider.cs's Cgi2Archive): the archive stream =
// ArchivePlaybackSource, its records provider = FileDownloadPipeline, the frame parser = H264VideoCodec, a downloaded
// AVI record file read through AviFile.
using ArchiveSubStreamBase = ArchivePlaybackSource;
using ArchiveRecordsProviderBase = FileDownloadPipeline;
using NalUnitValidator = H264VideoCodec;

internal class BDSeriesArchiveSourceManager : ArchiveSubStreamBase
{
    /// <summary>
    /// These are the playback rates offered for this series, as multiples of normal speed.
    /// </summary>
    public static readonly double[] PlaybackSpeeds = { 0.25, 0.5, 1, 2 };

    public BDSeriesArchiveSourceManager(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.ArchiveSubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool IsPositionFixed()
    {
        return true;
    }

    public override ArchiveRecordsProviderBase CreateDownloader()
    {
        // Searches and file listings both use the same storagemanagement list request, made
        // through ArchiveFileListReader.
        return new BewardArchiveSearch(conParams);
    }

    protected override ArchiveProviderBase CreateFragmentProvider()
    {
        return new BewardArchiveProvider(conParams);
    }

    protected override VideoCodec2 CreateFrameFilter()
    {
        return new NalUnitValidator(false);
    }

    protected override ArchiveReadSession CreateReadSession(Gardalor.IReferencedBytes videoSource)
    {
        return AviFile.Open(videoSource);
    }
}
