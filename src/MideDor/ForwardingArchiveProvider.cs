/*
 * Serves archive fragment requests by handing each one to a new ArchiveFragmentReader built from
 * the base class's connection parameters. Each call therefore opens its own locked control
 * session, and the reader's list is returned unchanged.
 */
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;

namespace MideDor
{
    internal class ForwardingArchiveProvider
        : ArchiveProviderBase
    {
        public ForwardingArchiveProvider(
            ConnectionParameters conParams )
            : base( conParams )
        {
        }

        public override System.Collections.Generic.List<ArchiveFragment> GetArchiveFragments( System.DateTime from, System.DateTime to )
        {
            var reader = new ArchiveFragmentReader( ConParams );
            var fragments = reader.GetArchiveFragments( from, to );
            return fragments;
        }
    }
}
