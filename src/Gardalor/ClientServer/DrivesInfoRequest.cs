using System;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// A client's request for the drives of the server's computer an archive may be put on (DrivesInfoRequestProcessor:
    /// the ready drives, each as an ArchiveDriveInfo).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class DrivesInfoRequest : ServerRequest
    {
        public DrivesInfoRequest(string serverUrl, AuthInfo authInfo)
            : base(serverUrl, authInfo)
        {
        }
    }
}
