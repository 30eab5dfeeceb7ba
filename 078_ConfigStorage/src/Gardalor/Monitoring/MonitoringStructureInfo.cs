using System;
using System.Collections.Generic;

namespace Gardalor.Monitoring
{
	/// <summary>
	/// The monitoring server's answer to GetAllInfo: the servers it watches.
	/// </summary>
	public class MonitoringStructureInfo
	{
		public List<MonitoringServerInfo> Servers { get; set; }
	}

	public class MonitoringServerInfo
	{
		public Guid ServerId { get; set; }
	}
}
