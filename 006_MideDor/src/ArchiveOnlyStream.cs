/*
 * Lists archive fragments for a time range by passing the request straight to a CameraApiClient
 * built from the same connection parameters that the base fragment provider receives.
 */
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;
using System.Linq;

internal class ArchiveOnlyStream : ArchiveFragmentProvider
{
    private readonly CameraApiClient _cameraApiClient;
    public ArchiveOnlyStream(ConnectionParameters conParams) : base(conParams)
    {
        _cameraApiClient = new CameraApiClient(conParams);
    }

    public override List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
    {
        List<ArchiveFragment> fragments = _cameraApiClient.GetArchiveFragments(from, to);
        return fragments;
    }
}
