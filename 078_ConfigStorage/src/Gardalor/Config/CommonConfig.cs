using System;
using System.Collections.Generic;
using System.Linq;

namespace Gardalor.Config
{
	/// <summary>
	/// The configuration of the whole system as the configuration store keeps it: its servers, channels, the
	/// channels' bindings to servers, and users. RevId changes with each saved revision.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class CommonConfig
	{
		private readonly List<SecServer> _servers = new List<SecServer>();
		private readonly List<User> _users = new List<User>();
		private readonly Dictionary<Guid, ChannelBindings> _channelsBindings = new Dictionary<Guid, ChannelBindings>();
		private ChannelsConfig _channelsConfig = new ChannelsConfig();

		public CommonConfig()
			: this(string.Empty)
		{
		}

		public CommonConfig(string name)
		{
			Id = Guid.NewGuid();
			RevId = Guid.NewGuid();
			Name = name;
		}

		public Guid Id { get; set; }

		public Guid RevId { get; set; }

		public string Name { get; set; }

		public IEnumerable<SecServer> Servers => _servers;

		public int ServersCount => _servers.Count;

		public IEnumerable<User> Users => _users;

		/// <summary>
		/// Channel id to the servers the channel is bound to.
		/// </summary>
		public Dictionary<Guid, ChannelBindings> ChannelsBindings => _channelsBindings;

		public ChannelsConfig ChannelsConfig => _channelsConfig;

		public void SetChannelsConfig(ChannelsConfig channelsConfig)
		{
			_channelsConfig = channelsConfig;
		}

		public void AddServer(SecServer server)
		{
			_servers.Add(server);
		}

		public void AddUser(User user)
		{
			_users.Add(user);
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
		/// Null when no user has the name.
		/// </summary>
		public User GetUserByName(string userName)
		{
			return _users.FirstOrDefault(user => user.Name == userName);
		}

		/// <summary>
		/// Null when no server has the id.
		/// </summary>
		public SecServer GetServer(Guid serverId)
		{
			return _servers.FirstOrDefault(server => server.Id == serverId);
		}
	}
}
