using System;
using System.Collections.Generic;
using System.Linq;

namespace Gardalor.Config
{
	/// <summary>
	/// The configuration of the whole system as the configuration store keeps it: its servers, channels, the
	/// channels' bindings to servers, users and their groups, maps, plans and monitoring. RevId changes with each
	/// saved revision, PrevRevId is the revision it was made from.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class CommonConfig
	{
		private readonly List<SecServer> _servers = new List<SecServer>();
		private readonly List<User> _users = new List<User>();
		private readonly List<UserGroup> _userGroups = new List<UserGroup>();
		private readonly List<SecMap> _secMaps = new List<SecMap>();
		private readonly List<SecMapsSwitcher> _secMapsSwitchers = new List<SecMapsSwitcher>();
		private Dictionary<Guid, ChannelBindings> _channelsBindings = new Dictionary<Guid, ChannelBindings>();
		private ChannelsConfig _channelsConfig = new ChannelsConfig();

		[NonSerialized]
		private Action<UserGroup> _channelsConfigChanged;

		public CommonConfig()
			: this(string.Empty)
		{
		}

		public CommonConfig(string name)
		{
			Id = Guid.NewGuid();
			RevId = Guid.NewGuid();
			Name = name;
			SuperUser = string.Empty;
			SuperPass = string.Empty;
			Plans = new List<Plan>();
			MonitoringInfo = new MonitoringInfo();
			ShortUsersInfo = new Dictionary<Guid, string>();
			ServersAllowedToConfigure = new Dictionary<Guid, List<Guid>>();
			AnalyticScheduledTasks = new List<AnalyticScheduledTaskSettings>();
			ArchiveMarkCategories = new List<ArchiveMarkCategory>();
			PluginSettings = new Dictionary<Guid, byte[]>();
		}

		public Guid Id { get; set; }

		public Guid RevId { get; set; }

		public Guid PrevRevId { get; set; }

		/// <summary>
		/// The revision the configuration backups go by: renewed only by a save that changes what the backups depend on.
		/// </summary>
		public Guid CriticalRevId { get; set; }

		/// <summary>
		/// The revision's number as the configurator counts them.
		/// </summary>
		public int RevNum { get; set; }

		public DateTime TimeStamp { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// The login and password hash that have every right in the system.
		/// </summary>
		public string SuperUser { get; set; }

		public string SuperPass { get; set; }

		public bool OnlySecureConnectionsAllowedForInternalClients { get; set; }

		/// <summary>
		/// The ports the servers send their channels' main and alternative streams to the multicast group on (0: none).
		/// </summary>
		public int MulticastPort { get; set; }

		public int MulticastAltPort { get; set; }

		public IEnumerable<SecServer> Servers => _servers;

		public int ServersCount => _servers.Count;

		public IEnumerable<User> Users => _users;

		public IEnumerable<UserGroup> UserGroups => _userGroups;

		/// <summary>
		/// The groups of newConfig whose rights differ from those of the same group (by id) here (UserGroup.Equals
		/// compares the rights); a group new in newConfig is not one of them.
		/// </summary>
		public IEnumerable<UserGroup> GetGroupsWithChangedRights(CommonConfig newConfig)
		{
			return newConfig.UserGroups.Where(group => _userGroups.Any(old => old.Id == group.Id && !old.Equals(group))).ToList();
		}

		/// <summary>
		/// Names of the users taken out of a configuration cut down for one user, by their ids.
		/// </summary>
		public Dictionary<Guid, string> ShortUsersInfo { get; private set; }

		/// <summary>
		/// Channel id to the servers the channel is bound to.
		/// </summary>
		public Dictionary<Guid, ChannelBindings> ChannelsBindings
		{
			get { return _channelsBindings; }
			set { _channelsBindings = value; }
		}

		public ChannelsConfig ChannelsConfig => _channelsConfig;

		public IEnumerable<SecMap> SecMaps => _secMaps;

		public int SecMapsCount => _secMaps.Count;

		public IEnumerable<SecMapsSwitcher> SecMapsSwitchers => _secMapsSwitchers;

		public List<Plan> Plans { get; set; }

		public MonitoringInfo MonitoringInfo { get; set; }

		public Gardalor.MessengerBotIntegrationDTO.BotServiceSettings BotServiceSettings { get; set; } = new Gardalor.MessengerBotIntegrationDTO.BotServiceSettings();

		public Gardalor.CloudIntegration.CloudSettings CloudSettings { get; set; } = new Gardalor.CloudIntegration.CloudSettings();

		public List<ArchiveMarkCategory> ArchiveMarkCategories { get; set; }

		/// <summary>
		/// Plug-in id to the plug-in's settings.
		/// </summary>
		public Dictionary<Guid, byte[]> PluginSettings { get; private set; }

		/// <summary>
		/// User group id to the servers the group may configure, for groups that configure only their servers.
		/// </summary>
		public Dictionary<Guid, List<Guid>> ServersAllowedToConfigure { get; private set; }

		public List<AnalyticScheduledTaskSettings> AnalyticScheduledTasks { get; private set; }

		/// <summary>
		/// Raised when channels are taken out of the configuration, with the group they were taken out for.
		/// </summary>
		public event Action<UserGroup> ChannelsConfigChanged
		{
			add { _channelsConfigChanged += value; }
			remove { _channelsConfigChanged -= value; }
		}

		public void SetChannelsConfig(ChannelsConfig channelsConfig)
		{
			_channelsConfig = channelsConfig;
		}

		public void AddServer(SecServer server)
		{
			_servers.Add(server);
		}

		public void RemoveServer(SecServer server)
		{
			_servers.Remove(server);
		}

		public bool HasServer(Guid serverId)
		{
			return _servers.Any(server => server.Id == serverId);
		}

		/// <summary>
		/// Null when no server has the id.
		/// </summary>
		public SecServer GetServer(Guid serverId)
		{
			return _servers.FirstOrDefault(server => server.Id == serverId);
		}

		/// <summary>
		/// Gives the server that has the old id the new one.
		/// </summary>
		public void ReplaceServerId(Guid oldServerId, Guid newServerId)
		{
			var server = GetServer(oldServerId);
			if (server != null)
				server.Id = newServerId;
		}

		public void AddUser(User user)
		{
			_users.Add(user);
		}

		public void RemoveUser(User user)
		{
			_users.Remove(user);
		}

		public void RemoveUsers(IEnumerable<User> users)
		{
			foreach (var user in users.ToList())
				_users.Remove(user);
		}

		public bool UserExists(Guid userId)
		{
			return _users.Any(user => user.Id == userId);
		}

		/// <summary>
		/// Null when no user has the id.
		/// </summary>
		public User GetUserById(Guid userId)
		{
			return _users.FirstOrDefault(user => user.Id == userId);
		}

		/// <summary>
		/// Null when no group has the id.
		/// </summary>
		public UserGroup GetGroupById(Guid groupId)
		{
			return _userGroups.FirstOrDefault(group => group.Id == groupId);
		}

		/// <summary>The channel's bindings; null when it has none.</summary>
		/// <summary>The address of the server with the id (PlateEventsExportProcessor sends a client there).</summary>
		public string GetServerUrl(Guid serverId)
		{
			return Servers.First(server => server.Id == serverId).GetServerUrl();
		}

		public ChannelBindings TryGetBindings(Guid channelId)
		{
			ChannelBindings bindings;
			return ChannelsBindings.TryGetValue(channelId, out bindings) ? bindings : null;
		}

		/// <summary>Null when no group has the name.</summary>
		public UserGroup GetGroupByName(string name)
		{
			return _userGroups.FirstOrDefault(group => group.Name == name);
		}

		/// <summary>
		/// Null when no user has the name.
		/// </summary>
		public User GetUserByName(string userName)
		{
			return _users.FirstOrDefault(user => user.Name == userName);
		}

		/// <summary>
		/// The user the login and password hash belong to; null when none does.
		/// </summary>
		public User GetAuthorizedUser(AuthInfo authInfo)
		{
			if (authInfo == null)
				return null;
			return _users.FirstOrDefault(user => user.Name == authInfo.UserName && user.PassHash != null
				&& user.PassHash.Equals(authInfo.Password, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// True when the login and password hash are the superuser's.
		/// </summary>
		public bool CheckSuperUser(AuthInfo authInfo)
		{
			return authInfo != null && authInfo.UserName == SuperUser
				&& string.Equals(authInfo.Password, SuperPass, StringComparison.OrdinalIgnoreCase);
		}

		public void FillShortUserInfo(IEnumerable<User> users)
		{
			foreach (var user in users)
				ShortUsersInfo[user.Id] = user.Name;
		}

		public void AddUserGroup(UserGroup userGroup)
		{
			_userGroups.Add(userGroup);
		}

		public void RemoveUserGroup(UserGroup userGroup)
		{
			_userGroups.Remove(userGroup);
		}

		public void RemoveUserGroups(IEnumerable<UserGroup> userGroups)
		{
			foreach (var userGroup in userGroups.ToList())
				_userGroups.Remove(userGroup);
		}

		public bool UserGroupExists(Guid userGroupId)
		{
			return _userGroups.Any(userGroup => userGroup.Id == userGroupId);
		}

		public void AddMap(SecMap map)
		{
			_secMaps.Add(map);
		}

		public void RemoveMap(SecMap map)
		{
			_secMaps.Remove(map);
		}

		public void AddMapSwitcher(SecMapsSwitcher mapsSwitcher)
		{
			_secMapsSwitchers.Add(mapsSwitcher);
		}

		public void RemoveMapSwitcher(SecMapsSwitcher mapsSwitcher)
		{
			_secMapsSwitchers.Remove(mapsSwitcher);
		}

		public void ClearMapSwitchers()
		{
			_secMapsSwitchers.Clear();
		}

		public void ForbidArchiveChannel(Guid channelId, UserGroup userGroup)
		{
			ChannelsBindings[channelId].ForbidArchiveForGroup(userGroup);
		}

		public void ForbidRTchannel(Guid channelId, UserGroup userGroup)
		{
			ChannelsBindings[channelId].ForbidRealTimeForGroup(userGroup);
		}

		public void ForbidChannelToConfigure(Guid channelId, UserGroup userGroup)
		{
			ChannelsBindings[channelId].ForbidConfigureForGroup(userGroup);
		}

		/// <summary>The group may watch the channel live again (a channel without bindings forbids no one).</summary>
		public void AllowRTchannel(Guid channelId, UserGroup userGroup)
		{
			ChannelBindings bindings;
			if (ChannelsBindings.TryGetValue(channelId, out bindings))
				bindings.ForbiddenGroupsRT.RemoveAll(group => group.Id == userGroup.Id);
		}

		public void AllowArchiveChannel(Guid channelId, UserGroup userGroup)
		{
			ChannelBindings bindings;
			if (ChannelsBindings.TryGetValue(channelId, out bindings))
				bindings.ForbiddenGroupsArchive.RemoveAll(group => group.Id == userGroup.Id);
		}

		public void AllowChannelToConfigure(Guid channelId, UserGroup userGroup)
		{
			ChannelBindings bindings;
			if (ChannelsBindings.TryGetValue(channelId, out bindings))
				bindings.ForbiddenGroupsConfigure.RemoveAll(group => group.Id == userGroup.Id);
		}

		/// <summary>
		/// The user may watch the channel live: the user's group is not among the channel's forbidden ones (a channel
		/// without bindings forbids no one). A user the credentials named no one (null) may not.
		/// </summary>
		public bool IsGrantedRtForUser(User user, Guid channelId)
		{
			return user != null && IsGrantedRtForGroup(user.Group, channelId);
		}

		public bool IsGrantedArchiveForUser(User user, Guid channelId)
		{
			return user != null && IsGrantedArchiveForGroup(user.Group, channelId);
		}

		public bool IsGrantedRtForGroup(UserGroup userGroup, Guid channelId)
		{
			ChannelBindings bindings;
			return userGroup != null && (!ChannelsBindings.TryGetValue(channelId, out bindings) || !bindings.IsRealTimeForbidden(userGroup));
		}

		public bool IsGrantedArchiveForGroup(UserGroup userGroup, Guid channelId)
		{
			ChannelBindings bindings;
			return userGroup != null && (!ChannelsBindings.TryGetValue(channelId, out bindings) || !bindings.IsArchiveForbidden(userGroup));
		}

		/// <summary>
		/// Null when no plan has the id.
		/// </summary>
		public Plan GetPlanById(Guid planId)
		{
			return Plans.FirstOrDefault(plan => plan.Id == planId);
		}

		public void RemovePlans(IEnumerable<Plan> plans)
		{
			foreach (var plan in plans.ToList())
				Plans.Remove(plan);
		}

		public List<Guid> GetAllowedToConfigureServersForUserGroup(Guid userGroupId)
		{
			List<Guid> serverIds;
			return ServersAllowedToConfigure.TryGetValue(userGroupId, out serverIds) ? serverIds : new List<Guid>();
		}

		/// <summary>
		/// The channels whose configuring is not forbidden to the user's group.
		/// </summary>
		public List<SecChannel> GetAllowedToConfigureChannelsForUser(User user)
		{
			return ChannelsConfig.SecChannels.Where(channel =>
			{
				ChannelBindings bindings;
				return !ChannelsBindings.TryGetValue(channel.Id, out bindings) || !bindings.IsConfigureForbidden(user.Group);
			}).ToList();
		}

		public void NotifyChannelsConfigChanged(UserGroup userGroup)
		{
			_channelsConfigChanged?.Invoke(userGroup);
		}

		/// <summary>
		/// Bindings left for channels the configuration no longer has are dropped.
		/// </summary>
		public void CheckConfigIntegrityAndFixIfCan()
		{
			foreach (var channelId in ChannelsBindings.Keys.Where(id => ChannelsConfig.GetChannel(id) == null).ToList())
				ChannelsBindings.Remove(channelId);
		}

		/// <summary>
		/// A copy that shares nothing with this configuration.
		/// </summary>
		public CommonConfig GetDeepCopy()
		{
			return BinarySerializer.Deserialize<CommonConfig>(BinarySerializer.Serialize(this));
		}
	}

	/// <summary>
	/// A category the archive's marks are put in.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ArchiveMarkCategory
	{
		public ArchiveMarkCategory()
		{
			Id = Guid.NewGuid();
		}

		public Guid Id { get; set; }

		public string Name { get; set; }
	}

	/// <summary>
	/// A scheduled analytics task's settings: the channels whose analytics it reports on.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class AnalyticScheduledTaskSettings
	{
		public AnalyticScheduledTaskSettings()
		{
			Id = Guid.NewGuid();
			ChannelIds = new List<Guid>();
		}

		public Guid Id { get; set; }

		public List<Guid> ChannelIds { get; set; }
	}
}
