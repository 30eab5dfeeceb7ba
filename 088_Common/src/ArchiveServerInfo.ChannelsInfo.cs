using System.Collections.Generic;

namespace Gardalor.Archiving
{
	public partial class ArchiveServerInfo
	{
		/// <summary>The archive's channels with their first and last frames (filled by
		/// ArchiveServices.TryGetArchiveServerInfoFromBase; not sent with the info).</summary>
		[field: System.NonSerialized]
		public List<ArchiveChannelInfo> ChannelsInfo { get; set; }
	}
}
