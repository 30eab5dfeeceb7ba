/*
 * Supplies archive fragment lists for a time range by passing every request to an
 * ArchiveFragmentReader2 built from the same connection parameters, so queries follow that
 * reader's paged device protocol.
 */
using Gardalor.IpDevices.Storage.Archive;
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.RealTimeFrameProviding;

using ConnectionExceptions = Basic.Exceptions.ConnectionException;

class ArchiveFragmentProvider18 : ArchiveFragmentProviderBase
{
    private readonly ArchiveFragmentReader2 _fragmentReader;

    public ArchiveFragmentProvider18(ConnectionParameters conParams)
        : base(conParams)
    {
        _fragmentReader = new ArchiveFragmentReader2(conParams);
    }

    public override List<ArchiveFragment> GetArchiveFragments(DateTime from, DateTime to)
    {
        return _fragmentReader.GetArchiveFragments(from, to);
    }
}
