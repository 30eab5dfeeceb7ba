/*
 * Answers archive fragment searches for the base provider by delegating to MediaFileFinder, which
 * returns fragments with start and end times only, without media paths.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

internal class ArchiveSearchProvider :
    ArchiveProviderBase
{
    private readonly MediaFileFinder _mediaFileFinder;

    public ArchiveSearchProvider(
        ConnectionParameters conParams )
        : base( conParams )
    {
        this._mediaFileFinder = new
            MediaFileFinder( conParams );
    }

    /// <summary>
    /// Each call opens and closes a full search session on the device. An empty list means that no
    /// record overlapped the range.
    /// </summary>
    public override List<ArchiveFragment> _bGpBPoAbhTlicB7P36eSwgT8eje(
        DateTime start, DateTime end )
    {
        List<ArchiveFragment>
            fragments =
                _mediaFileFinder.GetFragments(
                                              start,
                                              end );

        return fragments;
    }
}
