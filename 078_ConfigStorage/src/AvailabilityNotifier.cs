/*
 * Tracks which channels of a watched server the current server is reserving, and sends a
 * notification when that reserving should start or stop. LaunchReservingIfNeed takes the watched
 * server's availability status. It keeps only those of its channels that the config lists as
 * reserved by the current server, and compares them with a locked list of channel ids already
 * being reserved. The start and stop helpers update that list first and then notify, logging any
 * failure instead of throwing.
 */
using System;
using System.Collections.Generic;
using Gardalor.Common;
using Gardalor.Config;

internal class AvailabilityNotifier
{
    private readonly IConfigChangeNotifier _reservingNotifier;
    private readonly object _lock = new object();
    /// <summary>
    /// Ids of channels currently being reserved. Both helpers run only inside the lock in
    /// LaunchReservingIfNeed, so this list is only touched while _lock is held.
    /// </summary>
    private readonly List<Guid> _reservedChannelIds = new List<Guid>();
    private readonly global::Gardalor.IMcLogger _logger = ApplicationLog.GetLogger("Reserving");

    public AvailabilityNotifier(IConfigChangeNotifier reservingCh)
    {
        _reservingNotifier = reservingCh;
    }

    public void LaunchReservingIfNeed(Guid reservedServerId, AvailabilityStatus reservedServerAvailabilityStatus, CommonConfig config, Guid currentServerId)
    {
        if (config == null)
        {
            throw new ArgumentNullException("config");
        }

        // Read once, outside the lock. A channel is considered only if List.Contains finds it
        // here, which relies on SecChannel's equality.
        List<SecChannel> serverReservedChannels = config.GetServerReservedChannels(currentServerId);
        lock (_lock)
        {
            foreach (SecChannel secChannel in config.GetServerChannels(reservedServerId))
            {
                if (!serverReservedChannels.Contains(secChannel))
                {
                    continue;
                }

                // An owner that is not Available starts reserving only channels not already listed;
                // an Available owner stops only channels that are listed.
                if (reservedServerAvailabilityStatus != AvailabilityStatus.Available)
                {
                    if (!_reservedChannelIds.Contains(secChannel.Id))
                    {
                        StartReservingChannel(secChannel);
                    }
                }
                else if (_reservedChannelIds.Contains(secChannel.Id))
                {
                    StopReservingChannel(secChannel);
                }
            }
        }
    }

    private void StopReservingChannel(SecChannel chId)
    {
        // The id is removed before notifying, so if the notification fails the channel is still
        // treated as no longer reserved and a later Available call will not retry it.
        _reservedChannelIds.Remove(chId.Id);
        try
        {
            _logger.LogInfo($"Отправили канал на окончание резервирования: {chId.Id}.");
            _reservingNotifier.NotifyServerAdded(chId.Id);
        }
        catch (Exception e)
        {
            ApplicationLog.LogException(e, $"ЕХК: Ошибка при попытке отправить остановить резервирование канала: {chId.Id}.");
        }
    }

    private void StartReservingChannel(SecChannel chId)
    {
        // Added before notifying, so if the notification fails the id stays listed and later
        // non-Available calls will not retry the start.
        _reservedChannelIds.Add(chId.Id);
        try
        {
            _logger.LogInfo($"Отправили канал на начало резервирования: {chId.Id}.");
            _reservingNotifier.NotifyServerRemoved(chId.Id);
        }
        catch (Exception e)
        {
            ApplicationLog.LogException(e, $"ЕХК: Ошибка при попытке отправить канал на резервирование: {chId.Id}.");
        }
    }
}
