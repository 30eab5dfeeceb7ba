using System;
using System.Collections.Generic;
using Gardalor.Archiving;
using Gardalor.Config;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// A server's replication state as it answers a ReplicationInfoRequest: its manual replication flag and
    /// schedule, the time span of its replication archive, its archive write speed, and the archive infos of the
    /// other replication servers (ReplicationServerInfoMap, keyed by server id).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ReplicationInfo
    {
        public Guid ServerId { get; set; }

        /// <summary>The same value as ServerId.</summary>
        public Guid Id
        {
            get { return ServerId; }
            set { ServerId = value; }
        }

        public string ServerName { get; set; }

        public bool IsEnableManualReplication { get; set; }

        public ReplicationSheduler ReplicationSheduler { get; set; }

        public DateTime FirstReplicationFrameTime { get; set; }

        public DateTime LastReplicationFrameTime { get; set; }

        public double SaveSpeedMBytesPerSecond { get; set; }

        public Dictionary<Guid, ArchiveServerInfo> ReplicationServerInfoMap { get; set; }
    }
}
