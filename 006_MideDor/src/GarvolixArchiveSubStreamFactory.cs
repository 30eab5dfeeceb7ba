using Gardalor;
using Gardalor.RealTimeFrameProviding;
// The base is the PSIA archive stream (the same constructor and CreateDeviceClient hook).
using ArchiveSubStreamFactoryBase = PsiaArchiveStream;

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
