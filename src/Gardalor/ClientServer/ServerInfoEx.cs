using System;
using System.Collections.Generic;
using System.IO;
using Gardalor.Config;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// The full server info a client asks for (ServerInfoRequest): besides who the server is, its port and
    /// replication, its state and problems, the machine it runs on, the configuration it holds and its archive figures.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class ServerInfoEx : ServerInfo
    {
        public string ClientIp { get; set; }

        public int ServerPort { get; set; }

        public bool IsReplicationServer { get; set; }

        public bool IsEnableManualReplication { get; set; }

        public string BrirarelEdition { get; set; }

        public int ConfigurationProtocolVersion { get; set; }

        public int SslServerPort { get; set; }

        public bool IsClientAutoUpdateEnabled { get; set; }

        public bool UnavailableConfigSynchronization { get; set; }

        public DateTime ServerInitTime { get; set; }

        public ServerStates ServerState { get; set; }

        public string ServerArchiveProblemsDescription { get; set; }

        public string ServerStateDescription { get; set; }

        public IncorrectConfigProblem IncorrectConfigProblem { get; set; }

        public List<DriveHardwareSmartInfo> HardDrivesSMART { get; set; }

        public bool? Is64BitOperatingSystem { get; set; }

        public bool? Is64BitProcess { get; set; }

        public ulong TotalRamBytes { get; set; }

        public PerformanceServerInfo PerformServerInfo { get; set; }

        public int CoreNumber { get; set; }

        public string IpDevicePackVersion { get; set; }

        /// <summary>The processor's clock rate, in MHz.</summary>
        public uint ClockRate { get; set; }

        public string ClientUpdateVersion { get; set; }

        public LicParams UsedLicenses { get; set; }

        public Guid ConfigId { get; set; }

        public string ConfigName { get; set; }

        public Guid ConfigRevId { get; set; }

        public DateTime ConfigTimeStamp { get; set; }

        public bool IsReservedModeActivated { get; set; }

        public bool IsDatabaseUnavailable { get; set; }

        /// <summary>The server answers ArchiveDateTimeIntervalsRequest (the clients' archive intervals ask it).</summary>
        public bool IsArchiveIntervalsSupported { get; set; }

        public DateTime ServerLatestRecordTime { get; set; }

        public long TotalArchiveSizeInMb { get; set; }

        public long ArchiveWriteBytesPerSecond { get; set; }

        public double ArchiveWriteVideoFramesPerSecond { get; set; }

        public double ArchiveWriteSoundFramesPerSecond { get; set; }

        public bool IsErrorInFramesSaving { get; set; }

        public bool IsErrorInDbSaving { get; set; }

        public bool IsErrorInAllDrivesCorrupted { get; set; }

        public List<DriveType> ArchiveWritingDriveTypes { get; set; }

        public List<ArchiveDriveSettings> CachedLogicDrives { get; set; }
    }

    /// <summary>
    /// Makes the server info: the full one for a client at the given address, or the server's own.
    /// </summary>
    public interface IServerInfoProcessor
    {
        ServerInfoEx CreateServerInfoForClient(string clientIp);

        ServerInfo CreateServerInfo();
    }
}
