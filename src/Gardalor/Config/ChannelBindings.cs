using System;
using System.Collections.Generic;
using System.Linq;

namespace Gardalor.Config
{
	/// <summary>
	/// A channel's place in the system: the servers it is bound to in each role, the maps it stands on, and the
	/// user groups forbidden to watch it live, to watch its archive or to configure it.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ChannelBindings
	{
		public ChannelBindings()
		{
			MapsList = new List<SecMapLink>();
			ForbiddenGroupsRT = new List<UserGroup>();
			ForbiddenGroupsArchive = new List<UserGroup>();
			ForbiddenGroupsConfigure = new List<UserGroup>();
		}

		public Guid ServerId { get; set; }

		public Guid ReservedServerId { get; set; }

		public Guid ReplicationServerId { get; set; }

		public Guid VideoAnalyticsServerId { get; set; }

		public Guid PreviousServerId { get; set; }

		public List<SecMapLink> MapsList { get; set; }

		public List<UserGroup> ForbiddenGroupsRT { get; set; }

		public List<UserGroup> ForbiddenGroupsArchive { get; set; }

		public List<UserGroup> ForbiddenGroupsConfigure { get; set; }

		public IEnumerable<SecMap> MapSecMaps()
		{
			return MapsList.Select(link => link.secMap);
		}

		public void MapRemoveSecMap(SecMap map)
		{
			MapsList.RemoveAll(link => Equals(link.secMap, map));
		}

		public bool MapContainsSecMap(SecMap map)
		{
			return MapsList.Exists(link => Equals(link.secMap, map));
		}

		/// <summary>The channel's cell on the map's grid; -1 when the channel is not on the map.</summary>
		public int MapIndexBySecMap(SecMap map)
		{
			var link = MapsList.FirstOrDefault(l => Equals(l.secMap, map));
			return link == null ? -1 : link.index;
		}

		public void MapAdd(SecMap map, int index)
		{
			MapsList.Add(new SecMapLink { secMap = map, index = index });
		}

		public bool IsRealTimeForbidden(UserGroup group)
		{
			return ForbiddenGroupsRT.Exists(forbidden => forbidden.Id == group.Id);
		}

		public bool IsArchiveForbidden(UserGroup group)
		{
			return ForbiddenGroupsArchive.Exists(forbidden => forbidden.Id == group.Id);
		}

		public bool IsConfigureForbidden(UserGroup group)
		{
			return ForbiddenGroupsConfigure.Exists(forbidden => forbidden.Id == group.Id);
		}

		public void ForbidRealTimeForGroup(UserGroup group)
		{
			if (!IsRealTimeForbidden(group))
				ForbiddenGroupsRT.Add(group);
		}

		public void ForbidArchiveForGroup(UserGroup group)
		{
			if (!IsArchiveForbidden(group))
				ForbiddenGroupsArchive.Add(group);
		}

		public void ForbidConfigureForGroup(UserGroup group)
		{
			if (!IsConfigureForbidden(group))
				ForbiddenGroupsConfigure.Add(group);
		}
	}

	/// <summary>
	/// A channel's place on a map.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class SecMapLink
	{
		public SecMap secMap;

		/// <summary>The cell of the map's grid the channel stands in.</summary>
		public int index;
	}
}
