using System;

namespace Gardalor.CloudIntegration
{
    /// <summary>
    /// The system's link to the cloud, kept in the common configuration (<c>CommonConfig.CloudSettings</c>): the cloud
    /// account, whether the system is connected (and whether a user disconnected it) and its peer-to-peer settings.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class CloudSettings
    {
        public CloudAccountCredentials CloudAccountCredentials { get; set; } = CloudAccountCredentials.EmptyCredentials;

        public bool IsConnected { get; set; }

        public bool IsCloudManuallyDisconnected { get; set; }

        public PeerToPeerSettings PeerToPeerSettings { get; set; } = new PeerToPeerSettings();
    }

    /// <summary>The system's cloud id and whether clients may reach its servers peer to peer.</summary>
    [Serializable]
    [GardalorSerializable]
    public class PeerToPeerSettings
    {
        public int SystemId { get; set; }

        public bool IsPeerToPeerEnabled { get; set; }
    }
}
