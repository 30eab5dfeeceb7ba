using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Archiving;

public partial class ArchiveServices
{
	/// <summary>
	/// The server's archive info as its drives give it (used by 088's cross-camera step processor): the archive's
	/// first and last times and its channels of the asked kind (All: every channel). The drives keep their first
	/// and last times for the whole archive only, so each channel is given those. False while the server has no
	/// archive.
	/// </summary>
	public bool TryGetArchiveServerInfoFromBase(bool forceReload, ArchiveChannelType channelType, out ArchiveServerInfo serverInfo)
	{
		serverInfo = null;
		ArchiveManager2 archive = ServerContext.GetArchiveReader() as ArchiveManager2;
		ArchiveStorageManager drives = archive == null ? null : archive.DriveCollection;
		if (drives == null)
			return false;
		DateTime? first = drives.GetMinTime();
		DateTime? last = drives.GetMaxTime();
		List<Guid> channels = channelType == ArchiveChannelType.All ? drives.GetChannelIds() : drives.GetChannelIds(channelType);
		serverInfo = new ArchiveServerInfo
		{
			MinArchiveTime = first,
			MaxArchiveTime = last,
			ChannelsInfo = channels.Select(id => new ArchiveChannelInfo { Id = id, FirstFrameTime = first, LastFrameTime = last }).ToList()
		};
		return true;
	}
}
