/*
 * Archive playback identical to ArchivePlaybackService, except that the base class gets an
 * InputProxyChannelLister as its connection helper instead of an IsapiConnectionHelper.
 */
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using MideDor.DevCon.PSIA;
using MideDor.DevCon.PSIA.Archive;

internal class ArchiveSubStreamService : ArchivePlaybackService
{
    public ArchiveSubStreamService(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
    {
    }

    protected override PSIA_ISAPI_IpDeviceConnectionHelper CreateConnectionHelper()
    {
        return new InputProxyChannelLister(ConParams, null);
    }
}
