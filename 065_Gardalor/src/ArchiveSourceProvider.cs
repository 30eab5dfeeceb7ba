/*
 * Works out which remote archive sources a channel's playback should query, and answers two
 * questions about archive servers: whether a given URL pair is unregistered and whether a server
 * offers an operator archive. GetArchiveSources resolves the channel's primary, replication,
 * reserving and previous servers through the channels config reader and adds one RemoteArchiveInfo
 * per archive type, each with its own start offset and depth. Both URL checks walk the archive
 * server infos and match their URLs against the multi-server config. Until REQUEST_TIMEOUT has
 * passed since the type started, neither check touches the archives, and each returns a fixed
 * default instead.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.NewArchive;

/// <inheritdoc cref="IServerConnectionService"/>
internal class ArchiveSourceProvider : IService, IServerConnectionService
{
	#region Private fields
	/// <summary>
	/// Static latch shared by every instance: once set by CanRequestBeSent it stays true for the
	/// process, so the timeout is measured once from type initialisation, not per instance.
	/// </summary>
	private static bool _multiServerInited;

	private readonly IArchiveInfoService _archiveInfoService;
	private readonly IChannelsConfigReader _channelsConfigReader;
	private readonly IMultiServerConfigReader _multiServerConfigReader;

	// На реальной системе с большим конфигом первый запрос был более 70 секунд.
	// Очевидно, загружается в память графический кэш. Поэтому сделан таймаут. До его истечения не должно
	// быть запросов к архивам.
	private static readonly int _started = Environment.TickCount;
	/// <summary>
	/// 120 000 ms, i.e. two minutes measured from _started.
	/// </summary>
	private const int REQUEST_TIMEOUT = 120 * 1000;

	#endregion
	#region Constants
	/// <summary>
	/// Start offsets handed to RemoteArchiveInfo; an operator archive uses its source's offset plus
	/// 5, giving 5 for the main server, 25 for replication and 35 for reserving.
	/// </summary>
	public const int DeviceArchiveStartOffset = -10;
	public const int MainArchiveStartOffset = 0;
	public const int ReplicationStartOffset = 20;
	public const int ReservingStartOffset = 30;
	/// <summary>
	/// Only the event archives of the main and replication servers, plus the replication operator
	/// archive, get the full depth; every other source gets 15.
	/// </summary>
	public const int FullArchiveDepth = 120;
	public const int ShortArchiveDepth = 15;
	private static IMcLogger _logger;
	/// <summary>
	/// Created on first access with the RemoteArchives key and reused afterwards.
	/// </summary>
	public static IMcLogger Logger => _logger ?? (_logger = ErrorLogger.GetLogger(KEY_PART));
	private const string KEY_PART = "RemoteArchives";

	#endregion
	public ArchiveSourceProvider(IArchiveInfoService archiveInfoService, IChannelsConfigReader channelsConfigReader, IMultiServerConfigReader multiServerConfigReader)
	{
		_archiveInfoService = archiveInfoService;
		_channelsConfigReader = channelsConfigReader;
		_multiServerConfigReader = multiServerConfigReader;
	}

	/// <inheritdoc />
	public List<RemoteArchiveInfo> GetArchiveSources(Guid channelId, AuthInfo authInfo)
	{
		// Any missing reader, channel config or primary server returns this empty list rather than
		// null.
		var requests = new List<RemoteArchiveInfo>();

		if(_channelsConfigReader == null)
			return requests;

		var chConfig = _channelsConfigReader.FindChannelConfig(channelId);
		if(chConfig == null)
			return requests;

		var chDef = _channelsConfigReader.FindChannelConfig(channelId).ChDef;
		var subscriptionChannelId = chConfig.Bindings.ReplicationServerId;
		var reservedChannelId = chConfig.Bindings.ReservedServerId;
		var serverResolver = _channelsConfigReader.ServerForChannelResolver;

		// Without a primary server no other source is added, even if replication or reserving
		// bindings exist.
		var primeSrv = serverResolver.FindServerByChannel(channelId);

		if(primeSrv == null)
			return requests;

		var isDevice = DeviceArchiveSettings.DeviceArchiveSynchronizationEnabled(chDef);
		var protocol = NetworkProtocolProvider.GetNetworkProtocol();
		var mainServerUrls = primeSrv.GetServerUrls(protocol);

		requests.Add(new RemoteArchiveInfo(mainServerUrls, ArchiveTypes.EventArchive, authInfo,
			MainArchiveStartOffset, FullArchiveDepth));

		// Before the startup timeout this check returns true, so the main operator archive is
		// requested without consulting the archive server list.
		if(IsOperatorArchiveAvailableForServer(mainServerUrls, authInfo))
			requests.Add(new RemoteArchiveInfo(mainServerUrls, ArchiveTypes.OperatorArchive, authInfo,
				MainArchiveStartOffset + 5, ShortArchiveDepth));

		if(isDevice)
			requests.Add(new RemoteArchiveInfo(mainServerUrls, ArchiveTypes.DeviceArchive, authInfo,
				DeviceArchiveStartOffset, ShortArchiveDepth));

		// The binding id only gates the lookup; the server itself is resolved by channel, and a
		// null result silently skips both replication entries.
		if(subscriptionChannelId != Guid.Empty)
		{
			var replicationServer = serverResolver.FindReplicationServerByChannel(channelId);

			if(replicationServer != null)
			{
				var replicationUrls = replicationServer.GetServerUrls(protocol);
				requests.Add(new RemoteArchiveInfo(replicationUrls, ArchiveTypes.EventArchive, authInfo,
					ReplicationStartOffset, FullArchiveDepth));

				if(IsOperatorArchiveAvailableForServer(replicationUrls, authInfo))
					requests.Add(new RemoteArchiveInfo(replicationUrls, ArchiveTypes.OperatorArchive,
						authInfo, ReplicationStartOffset + 5, FullArchiveDepth));
			}
		}

		if(reservedChannelId != Guid.Empty)
		{
			var reservedServer = serverResolver.FindReservingServerByChannel(channelId);
			if(reservedServer != null)
			{
				var reservedUrls = reservedServer.GetServerUrls(protocol);
				requests.Add(new RemoteArchiveInfo(reservedUrls, ArchiveTypes.ReservingArchive, authInfo,
					ReservingStartOffset, ShortArchiveDepth));
				if(IsOperatorArchiveAvailableForServer(reservedUrls, authInfo))
					requests.Add(new RemoteArchiveInfo(reservedUrls, ArchiveTypes.OperatorArchive,
						authInfo, ReservingStartOffset + 5, ShortArchiveDepth));
			}
		}

		// A previous server adds only its event archive, at the main offset with short depth.
		if(chConfig.Bindings.PreviousServerId == Guid.Empty)
			return requests;

		SecServer previousServer = serverResolver.FindServer(chConfig.Bindings.PreviousServerId);
		if(previousServer == null)
			return requests;

		var previousServerUrls = previousServer.GetServerUrls(protocol);
		requests.Add(new RemoteArchiveInfo(previousServerUrls, ArchiveTypes.EventArchive, authInfo,
			MainArchiveStartOffset, ShortArchiveDepth));
		return requests;
	}
	/// <inheritdoc />
	public bool IsUnregisteredServer(ServerUrls urls, AuthInfo authInfo)
	{
		// During the startup window every server counts as registered.
		if(!CanRequestBeSent())
			return false;

		// With no multi-server config no server can be matched, so every URL pair counts as
		// unregistered.
		if(_multiServerConfigReader.ConfigExists)
		{
			foreach(var pair in _archiveInfoService.GetArchiveServerInfos())
			{
				var serverId = pair.Key;
				// Starts empty so that a config lookup failure is skipped by the first match and
				// falls through to the info-based checks below.
				ServerUrls oldUrl = new ServerUrls(string.Empty, string.Empty);
				try
				{
					oldUrl = _multiServerConfigReader.GetServerUrls(serverId);
				}
				catch(Exception)
				{
					// Пришлось глушить здесь исключение, поскольку метод перенесён в общий код,
					// и не может вызывать окон. Ситуация некасательная, невалидные конфиги отрабатывает
					// вызывающая сторона.
				}

				// A config URL match decides the result outright: registered only if the server
				// also has an info entry.
				if(!oldUrl.IsUrlsNullOrEmpty() && oldUrl.Equals(urls))
				{
					if(pair.Value == null)
						return true;
					return false;
				}

				// When the info carries its own URLs, those alone decide; a mismatch moves on to
				// the next server without trying the legacy check.
				if(pair.Value != null && !pair.Value.ServerUrls.IsUrlsNullOrEmpty())
				{
					if(!pair.Value.ServerUrls.Equals(urls))
						continue;
					return false;
				}

				//Если используется старый конфиг (без ServerUrls и startUrl)
				if(pair.Value != null && pair.Value.ServerUrl == urls.LocalUrl)
					return false;
			}
		}

		return true;
	}

	private bool CanRequestBeSent()
	{
		// Once latched, the timeout is never checked again.
		if(_multiServerInited)
			return true;

		if(TimeoutHelper.IsTimeout(_started, REQUEST_TIMEOUT))
			_multiServerInited = true;
		return _multiServerInited;
	}

	private bool IsOperatorArchiveAvailableForServer(ServerUrls servesUrls, AuthInfo authInfo)
	{
		// Opposite default to IsUnregisteredServer: operator archives are assumed available during
		// the startup window.
		if(!CanRequestBeSent())
			return true;

		if(_multiServerConfigReader.ConfigExists)
		{
			foreach(var pair in _archiveInfoService.GetArchiveServerInfos())
			{
				var serverId = pair.Key;

				ServerUrls oldUrl = new ServerUrls(string.Empty, string.Empty);
				try
				{
					oldUrl = _multiServerConfigReader.GetServerUrls(serverId);
				}
				catch(Exception)
				{
					// Пришлось глушить здесь исключение, поскольку метод перенесён в общий код,
					// и не может вызывать окон. Ситуация некасательная, невалидные конфиги отрабатывает
					// вызывающая сторона.
				}

				// A match without the operator type does not return false; the loop keeps looking,
				// and false comes only after every server has been checked.
				if(!oldUrl.IsUrlsNullOrEmpty() && oldUrl.Equals(servesUrls))
				{
					if(pair.Value == null)
					{
						//server without info in archive server list
						return false;
					}

					var serverInfo = pair.Value;
					if(serverInfo.AvailableArchiveTypes != null &&
					   serverInfo.AvailableArchiveTypes.Contains(ArchiveTypes.OperatorArchive))
					{
						return true;
					}
				}
			}
		}
		return false;
	}
}
