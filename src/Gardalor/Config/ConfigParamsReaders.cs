using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.ClientServer;
using Gardalor.Network;

namespace Gardalor.Config
{
	/// <summary>
	/// The general parameters of the system's common configuration: its identity and revision and the
	/// super user's credentials. ConfigExists is false while no common configuration has been received.
	/// </summary>
	public interface IGeneralConfigParamsReader
	{
		bool ConfigExists { get; }

		Guid Id { get; }

		Guid RevId { get; }

		DateTime TimeStamp { get; }

		string Name { get; }

		string SuperUser { get; }

		string SuperPass { get; }
	}

	/// <summary>
	/// The servers of the system as the common configuration lists them, and the server each channel is
	/// bound to.
	/// </summary>
	public interface IMultiServerConfigReader
	{
		bool ConfigExists { get; }

		IEnumerable<SecServer> Servers { get; }

		/// <summary>Null when no server has the id.</summary>
		SecServer FindServer(Guid serverId);

		/// <summary>Null when the channel is bound to no server of the configuration.</summary>
		SecServer FindServerByChannel(Guid channelId);

		string GetServerName(Guid serverId);

		string GetServerUrl(Guid serverId);

		ServerUrls GetServerUrls(Guid serverId);
	}

	/// <summary>
	/// Reads the common configuration the reader holds at the moment of each call.
	/// </summary>
	public abstract class CommonConfigParamsReaderBase
	{
		private readonly ICommonConfigReader _commonConfigReader;

		protected CommonConfigParamsReaderBase(ICommonConfigReader commonConfigReader)
		{
			if (commonConfigReader == null)
				throw new ArgumentNullException("commonConfigReader");
			_commonConfigReader = commonConfigReader;
		}

		public bool ConfigExists
		{
			get { return TryGetConfig() != null; }
		}

		/// <summary>Null while no common configuration has been received.</summary>
		protected CommonConfig TryGetConfig()
		{
			try
			{
				return _commonConfigReader.GetCommonConfig();
			}
			catch (CommonConfigNotFoundException)
			{
				return null;
			}
		}

		/// <summary>Throws CommonConfigNotFoundException while no common configuration has been received.</summary>
		protected CommonConfig GetConfig()
		{
			var config = TryGetConfig();
			if (config == null)
				throw new CommonConfigNotFoundException();
			return config;
		}
	}

	public class GeneralConfigParamsReader : CommonConfigParamsReaderBase, IGeneralConfigParamsReader
	{
		public GeneralConfigParamsReader(ICommonConfigReader commonConfigReader) : base(commonConfigReader)
		{
		}

		public Guid Id
		{
			get { return GetConfig().Id; }
		}

		public Guid RevId
		{
			get { return GetConfig().RevId; }
		}

		public DateTime TimeStamp
		{
			get { return GetConfig().TimeStamp; }
		}

		public string Name
		{
			get { return GetConfig().Name; }
		}

		public string SuperUser
		{
			get { return GetConfig().SuperUser; }
		}

		public string SuperPass
		{
			get { return GetConfig().SuperPass; }
		}
	}

	public class MultiServerConfigReader : CommonConfigParamsReaderBase, IMultiServerConfigReader
	{
		public MultiServerConfigReader(ICommonConfigReader commonConfigReader) : base(commonConfigReader)
		{
		}

		/// <summary>Empty while no common configuration has been received.</summary>
		public IEnumerable<SecServer> Servers
		{
			get
			{
				var config = TryGetConfig();
				return config == null ? Enumerable.Empty<SecServer>() : config.Servers.ToList();
			}
		}

		public SecServer FindServer(Guid serverId)
		{
			var config = TryGetConfig();
			return config == null ? null : config.GetServer(serverId);
		}

		public SecServer FindServerByChannel(Guid channelId)
		{
			var config = TryGetConfig();
			ChannelBindings bindings;
			if (config == null || config.ChannelsBindings == null || !config.ChannelsBindings.TryGetValue(channelId, out bindings))
				return null;
			return config.GetServer(bindings.ServerId);
		}

		/// <summary>Null when no server has the id.</summary>
		public string GetServerName(Guid serverId)
		{
			var server = FindServer(serverId);
			return server == null ? null : server.Name;
		}

		/// <summary>Throws when no server has the id.</summary>
		public string GetServerUrl(Guid serverId)
		{
			return GetExistingServer(serverId).GetServerUrl();
		}

		/// <summary>The server's HTTP addresses; throws when no server has the id.</summary>
		public ServerUrls GetServerUrls(Guid serverId)
		{
			return GetExistingServer(serverId).GetServerUrls(NetworkProtocol.Http);
		}

		private SecServer GetExistingServer(Guid serverId)
		{
			var server = FindServer(serverId);
			if (server == null)
				throw new GardalorException("No server " + serverId + " in the common configuration");
			return server;
		}
	}
}
