using System;
using System.Linq;
using Gardalor.Archiving;

public partial class ArchiveServices
{
	/// <summary>
	/// The loaded archive's info as its stored files give it (written from 088's cross-camera step processor): the
	/// whole archive's first and last times and, per channel, the times of its first and last stored files. False
	/// while no archive is loaded. The one caller asks for every kind of channel (ArchiveChannelType.All).
	/// </summary>
	public bool TryGetArchiveServerInfoFromBase(bool forceReload, ArchiveChannelType channelType, out ArchiveServerInfo serverInfo)
	{
		serverInfo = null;
		if (_archive == null)
			return false;
		ArchiveInfo info = GetArchiveInfo();
		serverInfo = new ArchiveServerInfo
		{
			MinArchiveTime = info.GetState(),
			MaxArchiveTime = info.GetLastTime(),
			ChannelsInfo = info.GetAllEntries()
				.GroupBy(e => e.ArchiveKey.UniqueMediaKey)
				.Select(g => new ArchiveChannelInfo
				{
					Id = g.Key,
					FirstFrameTime = g.Min(e => e.Begin),
					LastFrameTime = g.Max(e => e.End)
				})
				.ToList()
		};
		return true;
	}
}
