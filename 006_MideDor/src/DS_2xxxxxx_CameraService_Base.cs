/*
 * Provides the live stream and archive listing pieces of the camera service. The live stream
 * provider sets two Logger2 options when constructed and hands out an IsapiConnectionHelper for
 * PTZ, which MainStreamService replaces with an InputProxyChannelLister. ArchiveFragmentProvider
 * first asks its connection helper for the channel description, then searches the archive with it.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Basic.Exceptions;
using MideDor.DevCon.PSIA;
using MideDor.DevCon.PSIA.Archive;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;

public class VeldeDorPsiaProviderSettingsProvider : MediaStreamBase
{
    public VeldeDorPsiaProviderSettingsProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        Logger2.GBitOrder = GBitOrder.Back;
        Logger2._SupportsInputSoundTimelineSnchronizing_Brn(true);
    }

    protected override PSIA_ISAPI_IpDeviceConnectionHelper CreatePtzHelper()
    {
        return new IsapiConnectionHelper(ConParams, null);
    }
}

public class MainStreamService : VeldeDorPsiaProviderSettingsProvider
{
    public MainStreamService(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override PSIA_ISAPI_IpDeviceConnectionHelper CreatePtzHelper()
    {
        return new InputProxyChannelLister(ConParams, null);
    }
}

internal class ArchiveFragmentProvider : ArchiveProviderBase
{
    private readonly ArchiveSearchHelper _archiveHelper;
    private readonly IsapiConnectionHelper _connectionHelper;

    public ArchiveFragmentProvider(ConnectionParameters conParams,
            ArchiveSearchHelper archiveHelper = null,
            IsapiConnectionHelper connectionHelper = null)
        : base(conParams)
    {
        // A null argument is replaced by a helper built from the same connection parameters, so
        // callers can inject either helper, both or neither.
        _archiveHelper = archiveHelper ?? new ArchiveSearchHelper(conParams);
        _connectionHelper = connectionHelper ?? new IsapiConnectionHelper(ConParams, null);
    }

    public override List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
    {
        ChannelHeader connectionDescription = _connectionHelper.GetVideoConnectionDescription();
        List<PsiaArchiveFragment> archiveFragments = _archiveHelper.SearchArchive(connectionDescription, from, to);
        // List<T> is invariant, so the fragments are copied into a new list typed with the base
        // class.
        var list = new List<ArchiveFragment>(archiveFragments);
        return list;
    }
}
