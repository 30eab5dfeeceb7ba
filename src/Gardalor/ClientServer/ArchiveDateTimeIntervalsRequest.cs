using System;
using System.Collections.Generic;
using Gardalor.NewArchive;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// A client's request for the intervals the given channels have records in, in one archive of a server,
    /// between two times (ArchiveDateTimeIntervalRequestProcessor answers it with a list of intervals).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ArchiveDateTimeIntervalsRequest : ServerRequest
    {
        public ArchiveDateTimeIntervalsRequest(ServerUrls serverUrls, List<Guid> channelIds, DateTime fromTime, DateTime toTime,
            ArchiveTypes archiveType, AuthInfo authInfo)
            : base(serverUrls, authInfo)
        {
            ChannelIds = channelIds;
            FromTime = fromTime;
            ToTime = toTime;
            ArchiveType = archiveType;
        }

        public List<Guid> ChannelIds { get; private set; }

        public DateTime FromTime { get; private set; }

        public DateTime ToTime { get; private set; }

        public ArchiveTypes ArchiveType { get; private set; }
    }
}
