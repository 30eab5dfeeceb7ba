using System.Collections.Generic;

namespace Gardalor.Archiving
{
	public partial class ArchiveServerInfo
	{
		/// <summary>The archive's channels with their first and last frames (filled by
		/// ArchiveServices.TryGetArchiveServerInfoFromBase; not sent with the info).</summary>
		[field: System.NonSerialized]
		public List<ArchiveChannelInfo> ChannelsInfo { get; set; } = new List<ArchiveChannelInfo>();

		/// <summary>Whether the archive fails to store frames, to save its database, or finds all its drives corrupted (null: not known).</summary>
		public bool? IsErrorInFramesSaving { get; set; }

		public bool? IsErrorInDbSaving { get; set; }

		public bool? IsErrorInAllDrivesCorrupted { get; set; }
	}
}
