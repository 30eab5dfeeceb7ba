using System;
using System.Collections.Generic;

namespace Gardalor.Monitoring
{
	/// <summary>
	/// The servers of a system that the monitoring server watches: what MonitoringInfoPublisher sends it
	/// (SaveMonitoringServers) and what it answers to GetAllInfo.
	/// </summary>
	public class MonitoringStructureInfo
	{
		public MonitoringStructureInfo()
		{
		}

		public MonitoringStructureInfo(Guid systemId, List<MonitoringServerInfo> servers)
		{
			SystemId = systemId;
			Servers = servers;
		}

		/// <summary>The system's id (its common configuration's Id).</summary>
		public Guid SystemId { get; set; }

		public List<MonitoringServerInfo> Servers { get; set; }
	}

	public class MonitoringServerInfo
	{
		public MonitoringServerInfo()
		{
		}

		public MonitoringServerInfo(string name, string url, Guid serverId, List<MonitoringCameraInfo> cameras)
		{
			Name = name;
			Url = url;
			ServerId = serverId;
			Cameras = cameras;
		}

		public string Name { get; set; }

		public string Url { get; set; }

		public Guid ServerId { get; set; }

		/// <summary>The server's enabled cameras.</summary>
		public List<MonitoringCameraInfo> Cameras { get; set; }
	}

	public class MonitoringCameraInfo
	{
		public MonitoringCameraInfo()
		{
		}

		public MonitoringCameraInfo(string name, string ip, Guid id)
		{
			Name = name;
			Ip = ip;
			Id = id;
		}

		public string Name { get; set; }

		public string Ip { get; set; }

		public Guid Id { get; set; }
	}
}
