/*
 * Starts or stops reserving, on the current server, the channels of one watched server that the
 * current server reserves, following that server's ReservedServerStatus. When the status is
 * anything but Available, a channel not yet reserved is handed over through OnServerRemoved. When
 * the status is Available, a reserved channel is handed back through OnServerAdded.
 * _reservingChannelIds records which channels are being reserved and changes only under _syncRoot.
 * Start and stop core events are sent after the lock is released.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

internal class ReservingChannelLauncher
{
    private readonly ISingleServerNotifier _singleServerNotifier;
    private readonly CoreEventsDistributor _coreEventsDistributor;
    private readonly object _syncRoot = new object();
    /// <summary>
    /// An id is added or removed only after the notifier call returns without throwing, so a failed
    /// call leaves the set unchanged and the channel is tried again on the next status update.
    /// </summary>
    private readonly List<Guid> _reservingChannelIds = new List<Guid>();
    private readonly IMcLogger _logger = ErrorReporter.GetLogger("Reserving");

    public ReservingChannelLauncher(ISingleServerNotifier singleServerNotifier, CoreEventsDistributor coreEventsDistributor)
    {
        _singleServerNotifier = singleServerNotifier;
        _coreEventsDistributor = coreEventsDistributor;
    }

    public void LaunchReservingIfNeed(Guid reservedServerId, ReservedServerStatus reservedServerStatus, CommonConfig config, Guid currentServerId)
    {
        if (config == null) throw new ArgumentNullException(nameof(config));

        var reservedChannels = config.GetServerReservedChannels(currentServerId);

        var needDistributeStart = false;
        var doesStatusChanged = false;
        lock (_syncRoot)
        {
            foreach (var channel in config.GetServerChannels(reservedServerId))
            {
                if (!reservedChannels.Contains(channel))
                    continue;

                // NotAvailable, HasErrorInFramesSaving and ConstantReservation all lead here.
                if (reservedServerStatus != ReservedServerStatus.Available)
                {
                    if (!_reservingChannelIds.Contains(channel.Id))
                    {
                        StartReservingChannel(channel);
                        // The recheck tells whether the start went through, since
                        // StartReservingChannel swallows failures. The flag is reassigned for each
                        // started channel, so the last one decides. With ConstantReservation it is
                        // false and no start event is sent.
                        if (_reservingChannelIds.Contains(channel.Id))
                            needDistributeStart = reservedServerStatus != ReservedServerStatus.ConstantReservation;
                    }
                }
                else if (_reservingChannelIds.Contains(channel.Id))
                {
                    // The flag is set before the stop attempt, so a stop event follows even if
                    // StopReservingChannel logs a failure.
                    doesStatusChanged = true;
                    StopReservingChannel(channel);
                }
            }
        }

        // At most one start event and one stop event go out per call, however many channels
        // changed.
        if (needDistributeStart)
            DistributeStartReservingEvent(reservedServerId, currentServerId, reservedServerStatus);

        if (doesStatusChanged)
            DistributeStopReservingEvent(reservedServerId, currentServerId);
    }

    /// <summary>
    /// Ending reserving is signalled as the channel's server being added back. Exceptions are
    /// logged and not rethrown. The only caller holds _syncRoot.
    /// </summary>
    private void StopReservingChannel(SecChannel chId)
    {
        try
        {
            _logger.LogInfo(string.Format("Отправили канал на окончание резервирования: {0}.", chId.Id));
            _singleServerNotifier.OnServerAdded(chId.Id);
            _reservingChannelIds.Remove(chId.Id);
        }
        catch (Exception ex)
        {
            ErrorReporter.LogError(ex,
                string.Format("ЕХК: Ошибка при попытке отправить остановить резервирование канала: {0}.", chId.Id));
        }
    }

    /// <summary>
    /// Starting reserving is signalled as the channel's server being removed. On an exception the
    /// id is not added and the error is only logged.
    /// </summary>
    private void StartReservingChannel(SecChannel chId)
    {
        try
        {
            _logger.LogInfo(string.Format("Отправили канал на начало резервирования: {0}.", chId.Id));
            _singleServerNotifier.OnServerRemoved(chId.Id);
            _reservingChannelIds.Add(chId.Id);
        }
        catch (Exception ex)
        {
            ErrorReporter.LogError(ex, string.Format("ЕХК: Ошибка при попытке отправить канал на резервирование: {0}.", chId.Id));
        }
    }

    private void DistributeStartReservingEvent(Guid reservedServerId, Guid reservingServerId, ReservedServerStatus reserverdServerStatus)
    {
        var startedEvent = new ReservingStartedEvent(reservedServerId, reservingServerId, reserverdServerStatus);
        _coreEventsDistributor.DistributeCoreEvent(startedEvent, SystemInitiatorTypes.Subsystem, EventCategories.Info);
    }

    private void DistributeStopReservingEvent(Guid reservedServerId, Guid reservingServerId)
    {
        var stoppedEvent = new ReservingStoppedEvent(reservedServerId, reservingServerId);
        _coreEventsDistributor.DistributeCoreEvent(stoppedEvent, SystemInitiatorTypes.Subsystem, EventCategories.Info);
    }
}
