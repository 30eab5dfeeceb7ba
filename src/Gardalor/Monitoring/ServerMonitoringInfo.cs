using System.Collections.Generic;

namespace Gardalor.Monitoring
{
	/// <summary>
	/// A server's state as its monitoring answer gives it (ServerInfoRequestProcessor fills it, ServerInfoPoller reads
	/// it, ServerInformationMessage carries it): version, edition and state, the archive's size, write speed and depth
	/// (days), uptime (hours), the connected clients, the server's cameras, its process's load and its problems.
	/// </summary>
	public class ServerMonitoringInfo
	{
		public string ServerVersion { get; set; }

		public string ServerEdition { get; set; }

		public string ServerState { get; set; }

		public long ArchiveSizeMb { get; set; }

		public double ArchiveWriteSpeedMBps { get; set; }

		public double ArchiveDepthDays { get; set; }

		public double UptimeHours { get; set; }

		public List<ConnectedClientInfo> Clients { get; set; }

		public List<CameraStatistic> Cameras { get; set; }

		public double Cpu { get; set; }

		public double RamMb { get; set; }

		public bool IsReplicationServer { get; set; }

		public int Threads { get; set; }

		public ServerProblemsInfo Problems { get; set; }
	}
}
