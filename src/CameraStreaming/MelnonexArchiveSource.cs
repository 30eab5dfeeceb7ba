/*
 * Archive source that answers fragment queries for a time range. It hands each query to an
 * ArchiveSearcher2 built once in the constructor from a base-class member, then copies the results
 * into a list.
 */
using Gardalor.IpDevices.Storage.Archive;
using System;
using System.Collections.Generic;
using System.Linq;
using StreamHelpers;

namespace CameraStreaming
{
	internal class MelnonexArchiveSource : ArchiveProviderBase

	{

		protected ArchiveSearcher2 archiveSearcher;

		public MelnonexArchiveSource(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam) : base(conParam)
        {
            this.archiveSearcher = new ArchiveSearcher2(uxflhbFh2Jr, false);

        }

        public override List<ArchiveFragment> mijAormHMIX(DateTime fromDt, DateTime toDt)
        {
            IEnumerable<ArchiveFragment> archiveFragments = this.archiveSearcher.hNSGbyF9VLA(fromDt, toDt);
            // ToList walks the searcher's enumerable fully, so the search runs here and not later.
            // Cast only converts the sequence type, because the elements are already
            // ArchiveFragment.
            return archiveFragments.Cast<ArchiveFragment>().ToList();
        }
    }
}
