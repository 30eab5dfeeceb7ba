using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The archive stream of the CamTech DDR416H recorder (006 CamTechPlugin.RegisterDvr maps it to the archive stream and
/// takes the type's playback speeds from it). No file gives the recorder's own playback: the type has the drivers of
/// UniviewDeviceRegistrar's recorder, so it plays as that recorder's archive stream (the built LazyArchiveStream) at
/// that recorder's speeds.
/// </summary>
internal class DvrArchiveSettings : LazyArchiveStream
{
    public static readonly double[] PlaybackSpeeds = { 0.25, 0.5, 1, 2, 4, 8, 16 };

    public DvrArchiveSettings(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
        : base(conParams, archiveSubParams)
    {
    }
}
