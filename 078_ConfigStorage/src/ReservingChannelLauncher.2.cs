/*
 * Tracks which channels the current server is reserving on behalf of other servers.
 * LaunchReservingIfNeed receives one watched server's availability status and looks only at that
 * server's channels that the config marks as reserved by the current server. An Unavailable status
 * starts reserving a channel not yet in the list by notifying that its server was removed. Any
 * other status stops reserving a listed channel by notifying that its server was attached. The
 * list, guarded by a lock, keeps a repeated status from sending the same notification twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Common;
using Gardalor.Config;

// ReSharper disable once CheckNamespace
internal class ReservingChannelLauncher
{
	private readonly IMcLogger _logger = ErrorLogger.GetLogger("Reserving");

	private readonly IConfigChangeListener _configChangeListener;

	private readonly object _syncRoot = new object();

	private readonly List<Guid> _reservedChannelIds = new List<Guid>();

	public ReservingChannelLauncher(IConfigChangeListener configChangeListener)
	{
		_configChangeListener = configChangeListener;
	}

	public void LaunchReservingIfNeed(Guid reservedServerId, AvailabilityStatus reservedServerAvailabilityStatus, CommonConfig config, Guid currentServerId)
	{
		if (config == null)
		{
			throw new ArgumentNullException("config");
		}
		// Read outside the lock. It lists the channels the current server may take over.
		var serverReservedChannels = config.GetServerReservedChannels(currentServerId);
		lock (_syncRoot)
		{
			foreach (var serverChannel in config.GetServerChannels(reservedServerId))
			{
				// Channels of the watched server that this server does not reserve are skipped.
				if (!serverReservedChannels.Contains(serverChannel))
				{
					continue;
				}
				if (reservedServerAvailabilityStatus == AvailabilityStatus.Unavailable)
				{
					if (!_reservedChannelIds.Contains(serverChannel.Id))
					{
						StartReservingChannel(serverChannel);
					}
				}
				else if (_reservedChannelIds.Contains(serverChannel.Id))
				{
					StopReservingChannel(serverChannel);
				}
			}
		}
	}

	private void StopReservingChannel(SecChannel chId)
	{
		// The id is removed before notifying. If the notification throws, the error is only logged
		// and the channel still counts as no longer reserved.
		_reservedChannelIds.Remove(chId.Id);
		try
		{
			_logger.LogInfo($"Отправили канал на окончание резервирования: {chId.Id}.");
			_configChangeListener.NotifyServerAttached(chId.Id);
		}
		catch (Exception e)
		{
			ErrorLogger.LogExceptionWithMessage(e, $"ЕХК: Ошибка при попытке отправить остановить резервирование канала: {chId.Id}.");
		}
	}

	private void StartReservingChannel(SecChannel chId)
	{
		// The id is added before notifying. A failed notification is logged, and it is not retried
		// on later calls because the id is already listed.
		_reservedChannelIds.Add(chId.Id);
		try
		{
			_logger.LogInfo($"Отправили канал на начало резервирования: {chId.Id}.");
			_configChangeListener.NotifyServerRemoved(chId.Id);
		}
		catch (Exception e)
		{
			ErrorLogger.LogExceptionWithMessage(e, $"ЕХК: Ошибка при попытке отправить канал на резервирование: {chId.Id}.");
		}
	}
}
