using System;
using System.Collections.Generic;
using Gardalor.NewArchive;

namespace Gardalor.Archiving
{
	/// <summary>
	/// What a server tells of its archive. The configuration store keeps it per server as it comes
	/// (ArchiveServerRegistry) and reads none of it; the servers read its time span and archive types.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public partial class ArchiveServerInfo
	{
		public DateTime? MinArchiveTime { get; set; }

		public DateTime? MaxArchiveTime { get; set; }

		public List<ArchiveTypes> AvailableArchiveTypes { get; set; }

		public string ServerName { get; set; }

		/// <summary>The server's addresses, and its one address of older configurations (065's ArchiveSourceProvider
		/// matches a server's archive info by them).</summary>
		[field: NonSerialized]
		public Gardalor.ClientServer.ServerUrls ServerUrls { get; set; }

		public string ServerUrl { get; set; }
	}
}
