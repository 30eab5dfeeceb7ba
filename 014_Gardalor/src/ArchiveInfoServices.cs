using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.ConfigProviding;

/// <summary>
/// The archive infos of the servers of the system, kept up to date once started; GetArchiveServerInfos gives them
/// by server id.
/// </summary>
public interface IArchiveServerInfoSource
{
	void Start(Guid serverId, Func<CommonConfig> configProvider, IArchiveInfoRequestCreator requestCreator);

	Dictionary<Guid, ArchiveServerInfo> GetArchiveServerInfos();

	void Release();
}

/// <summary>
/// Makes the requests by which an application asks the servers for their archive infos, with the credentials that
/// application has (a server its own, a client its user's).
/// </summary>
public interface IArchiveInfoRequestCreator
{
}

/// <summary>
/// The archive info requests of a server application: they go out under this server's id, read from its own config.
/// </summary>
public class ServerAppArchiveInfoRequestCreator : IArchiveInfoRequestCreator
{
	private readonly ISingleServerConfigReader _singleServerConfigReader;

	public ServerAppArchiveInfoRequestCreator(ISingleServerConfigReader singleServerConfigReader)
	{
		if (singleServerConfigReader == null)
			throw new ArgumentNullException("singleServerConfigReader");
		_singleServerConfigReader = singleServerConfigReader;
	}
}

/// <summary>
/// A part the server registers as the owner of its archive.
/// </summary>
public interface IArchiveOwner
{
}

namespace Gardalor.ConfigProviding
{
	/// <summary>
	/// What the replication side tells of a channel: its replication schedule and the server that balances it.
	/// </summary>
	public interface IReplicationArchiveProvider
	{
		ReplicationSheduler GetReplicationSheduler(Guid channelId);

		Guid GetExternalBalancerId(Guid channelId);
	}
}
