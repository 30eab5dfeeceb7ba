/*
 * Archive stream provider whose archive client is a SingleChannelSource, so its requests always
 * name channel 1.
 */
using Gardalor.RealTimeFrameProviding;

// ReSharper disable once CheckNamespace

internal class GarvolixArchiveStream : MelnonexArchiveStreamProvider
{
    public GarvolixArchiveStream(ConnectionParameters conParams,
        ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
    {
        archiveClient = new SingleChannelSource(base.ConParams);
    }
}
