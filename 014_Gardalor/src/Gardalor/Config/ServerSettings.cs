using System;
using System.Collections.Generic;

namespace Gardalor.Config
{
	/// <summary>
	/// This server's own settings: the drives its archive lives on, the network folders it shares, the port
	/// it listens on, whether it opens its ports (UPnP) and pushes to a push server, and its multicast interface.
	/// </summary>
	[Serializable]
	public class ServerSettings
	{
		public List<ArchiveDriveSettings> archiveDrivesList = new List<ArchiveDriveSettings>();

		public List<NetworkDriveSettings> networkDrives = new List<NetworkDriveSettings>();

		public int ServerPort { get; set; }

		public bool? IsPortOpeningEnable { get; set; }

		public bool? IsUseUpnp { get; set; }

		public bool? PushAgentEnabled { get; set; }

		public string PushServerAddress { get; set; }

		public string PushServerLogin { get; set; }

		public string PushServerPassword { get; set; }

		public bool? MulticastAllowed { get; set; }

		public string MulticastInterfaceMacAddress { get; set; }

		public bool IsServerRunNotAsSystem { get; set; }

		public Guid VersionId { get; set; }
	}
}
