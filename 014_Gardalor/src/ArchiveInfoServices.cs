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
/// The archive infos the system's configuration storage keeps (ArchiveServerRegistry: the servers push theirs and
/// the stale ones drop out), as this server reads them from the storage part it runs: once started, those of the
/// servers of the current configuration.
/// </summary>
internal class ArchiveServerInfoSource : IArchiveServerInfoSource
{
	private readonly VideowallService _configStorage;
	private volatile Func<CommonConfig> _configProvider;

	public ArchiveServerInfoSource(VideowallService configStorage)
	{
		if (configStorage == null)
			throw new ArgumentNullException("configStorage");
		_configStorage = configStorage;
	}

	public void Start(Guid serverId, Func<CommonConfig> configProvider, IArchiveInfoRequestCreator requestCreator)
	{
		if (configProvider == null)
			throw new ArgumentNullException("configProvider");
		_configProvider = configProvider;
	}

	/// <summary>Empty before Start, after Release and while the storage part has no registry yet.</summary>
	public Dictionary<Guid, ArchiveServerInfo> GetArchiveServerInfos()
	{
		var result = new Dictionary<Guid, ArchiveServerInfo>();
		var configProvider = _configProvider;
		var registry = _configStorage.GetArchiveServerRegistry();
		if (configProvider == null || registry == null)
			return result;
		var config = configProvider();
		foreach (var pair in registry.GetActiveServers())
			if (config == null || config.HasServer(pair.Key))
				result.Add(pair.Key, pair.Value);
		return result;
	}

	public void Release()
	{
		_configProvider = null;
	}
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

namespace Gardalor.Archiving
{
	/// <summary>
	/// Reads the events, channels and frames of the archives of the system (the plug-ins' and analysers' archive
	/// reader).
	/// </summary>
	public interface IArchiveEventsReader
	{
		System.Collections.Generic.List<RawChannelInfo> GetChannels(Guid? filteredPlugin);

		System.Collections.Generic.List<EventTypeInfo> GetEventTypes(bool? onlyUnifiedLogEvents, bool isOnlyWithGuiName);

		FindUnifiedLogEventsResult FindUnifiedLogEvents(UnifiedLogEventsSearchParams searchParams);

		System.Threading.Tasks.Task<FindUnifiedLogEventsResult> FindUnifiedLogEventsAsync(UnifiedLogEventsSearchParams searchParams);

		FindSpecialEventsResult FindSpecialEvents(SpecialEventsSearchParams searchParams);

		bool FindVideoFrameNearest(Guid srcId, DateTime time, out int width, out int height, out int stride, out int format,
			out byte[] bytes, out DateTime? frameTime, FrameSearchDirection dir = FrameSearchDirection.Nearest);
	}
}
