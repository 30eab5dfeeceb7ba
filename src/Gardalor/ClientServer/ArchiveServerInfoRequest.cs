using System;
using Gardalor.Archiving;

namespace Gardalor.ClientServer
{
    /// <summary>A client's request for the server's archive info of one archive kind (ArchiveServerInfoRequestProcessor).</summary>
    [Serializable]
    [GardalorSerializable]
    public class ArchiveServerInfoRequest : ServerRequest
    {
        public ArchiveServerInfoRequest(string serverUrl, AuthInfo authInfo, ArchiveChannelType archiveChannelType)
            : base(serverUrl, authInfo)
        {
            ArchiveChannelType = archiveChannelType;
        }

        public ArchiveChannelType ArchiveChannelType { get; private set; }
    }
}
