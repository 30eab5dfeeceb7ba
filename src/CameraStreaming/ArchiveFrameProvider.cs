/*
 * Lists recorded archive fragments for a time window. Each call asks the session factory for a
 * fresh query and hands it, with the start and end times, to the searcher. Both helpers are built
 * once from the base class's Parameters.
 */
using Gardalor.RealTimeFrameProviding;
using System.Collections.Generic;

namespace CameraStreaming
{
    internal class ArchiveFrameProvider : StreamHelpers.ArchiveProviderBase
    {
        private readonly ArchiveSearcher archiveSearcher;
        private readonly ArchiveSessionFactory sessionFactory;

        public ArchiveFrameProvider(ConnectionParameters parameters)
            : base(parameters)
        {
            archiveSearcher = new ArchiveSearcher(Parameters, null);
            sessionFactory = new ArchiveSessionFactory(Parameters, null);
        }

        public override List<Gardalor.IpDevices.Storage.Archive.ArchiveFragment> GetArchiveFragments(System.DateTime start, System.DateTime end)
        {
            ArchiveQuery payload = sessionFactory.CreateQuery();
            // The results are copied into a new list that the caller owns.
            return new List<Gardalor.IpDevices.Storage.Archive.ArchiveFragment>(archiveSearcher.GetArchiveFragments(payload, start, end, null));
        }
    }
}
