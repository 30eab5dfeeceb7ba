using System;
using Gardalor.NewArchive;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// A client's request for one channel's recorded fragments in one archive of a server between two times
    /// (GetFragmentsIntervalRequestProcessor answers it with one VideoFragment array, at most MaxObjectsNum error
    /// fragments among them).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class GetFragmentsIntervalRequest : ServerRequest
    {
        public GetFragmentsIntervalRequest(ServerUrls serverUrls, Guid channelId, DateTime fromTime, DateTime toTime,
            int maxObjectsNum, ArchiveTypes archiveType, AuthInfo authInfo)
            : base(serverUrls, channelId, authInfo)
        {
            FromTime = fromTime;
            ToTime = toTime;
            MaxObjectsNum = maxObjectsNum;
            ArchiveType = archiveType;
        }

        public GetFragmentsIntervalRequest(string serverUrl, Guid channelId, DateTime fromTime, DateTime toTime,
            int maxObjectsNum, ArchiveTypes archiveType, AuthInfo authInfo)
            : this(new ServerUrls(serverUrl), channelId, fromTime, toTime, maxObjectsNum, archiveType, authInfo)
        {
        }

        public DateTime FromTime { get; private set; }

        public DateTime ToTime { get; private set; }

        public int MaxObjectsNum { get; private set; }

        public ArchiveTypes ArchiveType { get; private set; }
    }

    /// <summary>
    /// A client's request for the rough fragments of one channel's stream around a time, in one archive of a server
    /// (GetFragmentsRudeRequestProcessor answers it with one VideoFragment array).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class GetFragmentsRudeRequest : ServerRequest
    {
        public GetFragmentsRudeRequest(ServerUrls serverUrls, Guid channelId, ArchiveTypes archiveType, Gardalor.NewArchive.MediaTypes mediaType,
            DateTime queryTimeUtc, AuthInfo authInfo)
            : base(serverUrls, channelId, authInfo)
        {
            ArchiveType = archiveType;
            MediaType = mediaType;
            QueryTimeUtc = queryTimeUtc;
        }

        public ArchiveTypes ArchiveType { get; private set; }

        public Gardalor.NewArchive.MediaTypes MediaType { get; private set; }

        public DateTime QueryTimeUtc { get; private set; }
    }
}
