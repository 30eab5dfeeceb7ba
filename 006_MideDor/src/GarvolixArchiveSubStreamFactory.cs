using Gardalor;
using Gardalor.RealTimeFrameProviding;

// ReSharper disable once CheckNamespace

internal class GarvolixArchiveSubStreamFactory : ArchiveSubStreamFactoryBase
{
    public GarvolixArchiveSubStreamFactory(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
        : base(conParams, archiveSubParams)
    {
    }

    protected override PsiaDeviceClient CreateDeviceClient()
    {
        return new GarvolixArchiveSearch(conParams);
    }
}
