using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Config;

/// <summary>
/// Класс для работы с резервными серверами
/// </summary>
public class ServerReservationTracker
{
    /// <summary>
    /// Количество проверок для идентификации сервера как недоступного
    /// </summary>
    const int CHECK_ATTEMPTS = 10;

    /// <summary>
    /// Failed checks after which a server with fast reservation is treated as unavailable.
    /// </summary>
    const int CHECK_ATTEMPTS_FAST = 2;

    /// <summary>
    /// Количество неудачных попыток передачи файла резервного сервера
    /// </summary>
    const long FILE_TRANSFER_REQUEST_ATTEMPTS = 8;

    readonly CommonConfig _config;

    readonly Dictionary<Guid, List<Guid>> _myReservedServersWithChannels = new Dictionary<Guid, List<Guid>>();
    readonly Dictionary<Guid, SecServer> _serversMap = new Dictionary<Guid, SecServer>();
    readonly Dictionary<Guid, long> _attemptCountMap = new Dictionary<Guid, long>();
    readonly Dictionary<Guid, long> _fileTransferRequestAttemptCountMap = new Dictionary<Guid, long>();

    /// <summary>
    /// Объект для блокировки для потоко-безопасного чтения и записи переменных класса
    /// </summary>
    readonly object _classLocker = new object();

    public ServerReservationTracker(CommonConfig config)
    {
        _config = config;
    }

    /// <summary>
    /// Метод для инициализации серверов которые ассоциированы с резервными каналами
    /// </summary>
    /// <param name="myReservedChannelsDefs">Резервные каналы для данного сервера</param>
    public void Initialize(List<SecChannel> myReservedChannelsDefs)
    {
        try
        {
            if (myReservedChannelsDefs == null || myReservedChannelsDefs.Count < 1)
            {
                return;
            }

            foreach (var ch in myReservedChannelsDefs)
            {
                try
                {
                    // The indexer throws for a channel with no binding. The inner catch logs it
                    // and moves on, so one bad channel does not stop the others.
                    var serverId = _config.ChannelsBindings[ch.Id].ServerId;

                    // Only enabled channels that have both a reserving server and an owning server
                    // are tracked. The entry is keyed by the owning server, not this one.
                    if (!ch.IsDisabled && _config.ChannelsBindings[ch.Id].ReservedServerId != Guid.Empty && serverId != Guid.Empty)
                    {
                        // All four maps get the key together, so every tracked server has a
                        // channel list, a server object and both counters starting at 0.
                        if (!_myReservedServersWithChannels.ContainsKey(serverId))
                        {
                            _myReservedServersWithChannels.Add(serverId, new List<Guid>());
                            _serversMap.Add(serverId, _config.GetServer(serverId));
                            _attemptCountMap.Add(serverId, 0);
                            _fileTransferRequestAttemptCountMap.Add(serverId, 0);
                        }

                        if (!_myReservedServersWithChannels[serverId].Contains(ch.Id))
                        {
                            _myReservedServersWithChannels[serverId].Add(ch.Id);
                        }
                    }

                }
                catch (Exception ex)
                {
                    ErrorLogger.LogError(ex, "");
                }

            }

        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(ex, "");
        }
    }

    /// <summary>
    /// Метод для получения каналов резервирования данного сервера
    /// </summary>
    /// <param name="serverId">ID сервера</param>
    /// <returns>Лист с резервными каналами</returns>
    public List<Guid> GetChannelsForServer(Guid serverId)
    {
       // An unknown server gets a fresh empty list. A known one gets the live internal list, so
       // changes made by the caller affect the tracker.
       return _myReservedServersWithChannels.ContainsKey(serverId) ? _myReservedServersWithChannels[serverId] : new List<Guid>();
    }

    /// <summary>
    /// Метод возвращает список ссылок на резервные серверы
    /// </summary>
    public List<SecServer> ReservedServers { get { return _serversMap.Values.ToList(); } }

    /// <summary>
    /// Метод обновления счетчика подсчета неактивных проходов резервирования сервера и общего текущего количества резервируемых серверов
    /// </summary>
    /// <param name="serverId">ID обновляемого сервера</param>
    public void RecordReservationResult(Guid serverId, bool update)
    {
        lock (_classLocker)
        {
            // The two counters move in opposite directions. On success the failure count resets
            // and the success count grows; on failure the reverse happens. Unknown server IDs are
            // ignored.
            if (_attemptCountMap.ContainsKey(serverId))
            {
                if (update)
                {
                    _attemptCountMap[serverId] = 0;
                }
                else
                {
                    _attemptCountMap[serverId]++;
                }
            }

            if (_fileTransferRequestAttemptCountMap.ContainsKey(serverId))
            {
                if (update)
                {
                    _fileTransferRequestAttemptCountMap[serverId]++;
                }
                else
                {
                    _fileTransferRequestAttemptCountMap[serverId] = 0;
                }
            }
        }
    }

    /// <summary>
    /// Метод возвращает список id недоступных серверов, которые имеют резервные каналы на данном сервере
    /// </summary>
    /// <returns>Список недоступных серверов</returns>
    public List<Guid> GetServersNeedingReserve()
    {
        lock (_classLocker)
        {
            var result = new List<Guid>();

            foreach (var sIdToCounter in _attemptCountMap)
            {
                var sId = sIdToCounter.Key;

                // The threshold is chosen per server on every call: for example, 2 failures in a
                // row flag a fast-reservation server, while others need 10.
                var count = _config.GetServer(sId).UseFastReservation ? CHECK_ATTEMPTS_FAST : CHECK_ATTEMPTS;

                // The count is not reset here, so a server stays in the result until a successful
                // check resets its count.
                if (sIdToCounter.Value >= count)
                {
                    result.Add(sId);
                }
            }

            return result;

        }
    }

    /// <summary>
    /// Метод возвращает список id серверов, которых не смог зарезервировать к-либо сервер кластера
    /// </summary>
    /// <returns>Список серверов</returns>
    public List<Guid> GetServersWithSuccessStreak()
    {
        lock (_classLocker)
        {
            var result = new List<Guid>();

            foreach (var sIdToCounter in _fileTransferRequestAttemptCountMap)
            {
                // A server is listed after 8 or more successes in a row. Any single failure sets
                // its streak back to 0.
                if (sIdToCounter.Value >= FILE_TRANSFER_REQUEST_ATTEMPTS)
                {
                    result.Add(sIdToCounter.Key);
                }
            }

            return result;
        }
    }
}
