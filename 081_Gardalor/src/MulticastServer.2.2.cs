/*
 * Keeps one UDP multicast transmitter running for each active channel and stream type. Callers
 * report interest through AddChannel and failures through MonitoredChannelStartFail, and Channels
 * lists what is transmitting. Each DoWork pass prunes stream entries older than ChannelTimeoutMs
 * and reads the active streams from a StreamCache. It then stops transmitters whose key is no
 * longer active, starts transmitters for active keys that lack one and calls RemoveEmptyStreams.
 * When a transmitter fails to start or raises TransmitterDestroyed, its key is removed from the
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Config;

public class MulticastServer : MulticastServerBase
{
    /// <summary>
    /// Age limit for stream entries: RemoveInvalidMonitoringData prunes anything older than the
    /// current UTC time minus 180000 ms, that is three minutes.
    /// </summary>
    public const int ChannelTimeoutMs = 180000;

    /// <summary>
    /// Guards _transmitters and the cache removals; lock is reentrant, so TransmittersStart can
    /// call MonitoredChannelStartFail while already holding it.
    /// </summary>
    private readonly object _lockObject = new object();

    /// <summary>
    /// At most one transmitter per channel id and stream type, because TransmittersStart skips a
    /// key that already has one.
    /// </summary>
    private readonly List<UdpTransmitter> _transmitters = new List<UdpTransmitter>();

    private readonly StreamCache _stateManager = new StreamCache();

    private readonly IChannelsConfigReader _channelsConfigReader;

    private readonly int _multicastPort;

    private readonly string _networkInterface;

    /// <summary>
    /// Returns the first IP address of the chosen adapter, which every transmitter uses as its
    /// local address.
    /// </summary>
    public string LocalIpAddress => _networkInterface;


    /// <summary>
    /// Builds a new list under the lock, so callers can enumerate it while DoWork adds or removes
    /// transmitters.
    /// </summary>
    public List<StreamKey> Channels
    {
        get
        {
            lock (_lockObject)
            {
                return new List<StreamKey>(_transmitters.Select(x => new StreamKey(x.ChannelId, x.StreamType)));
            }
        }
    }

    /// <summary>
    /// Picks the adapter whose MAC matches adapterMacAddress, ignoring case. If no MAC is given or
    /// none matches, it falls back to the first adapter and logs an error when more than one
    /// exists; it throws when there are no adapters.
    /// </summary>
    public MulticastServer(PlatformServicesProvider platformServicesProvider, IChannelsConfigReader channelsConfigReader, string name, string adapterMacAddress, int port) : base(name, true)
    {
        if (platformServicesProvider == null)
        {
            throw new ArgumentNullException(nameof(platformServicesProvider));
        }

        if (channelsConfigReader == null)
        {
            throw new ArgumentNullException(nameof(channelsConfigReader));
        }

        _channelsConfigReader = channelsConfigReader;
        _multicastPort = port;

        var networkAdapters = platformServicesProvider.GetIpHelperServices().GetNetworkAdapters();
        NetworkAdapterInfo selectedNetworkInterfaceInfo = null;

        if (!string.IsNullOrEmpty(adapterMacAddress))
        {
            selectedNetworkInterfaceInfo = networkAdapters.FirstOrDefault(f => f.MacAddress.Equals(adapterMacAddress, StringComparison.InvariantCultureIgnoreCase));

            if (selectedNetworkInterfaceInfo == null)
            {
                Logger.LogError("Не удалось получить сетевой интерфейс записанный в конфигурации.");
            }
        }

        if (selectedNetworkInterfaceInfo == null)
        {
            Logger.LogInfo("Не задан сетевой интерфейс для multicast вещания. Попытка выбрать интерфейс автоматически.");
            Logger.LogInfo($"Всего найдено интерфейсов: {networkAdapters.Count}");

            if (networkAdapters.Count > 1)
            {
                Logger.LogError("Внимание! Обнаружено больше 1 сетевого интерфейса, для корректной работы необходимо задать сетевой интерфейс для multicast вещания в конфигураторе.");
            }

            selectedNetworkInterfaceInfo = networkAdapters.FirstOrDefault();

            if (selectedNetworkInterfaceInfo == null)
            {
                Logger.LogInfo("Подходящий сетевой интерфейс не найден.");
                throw new Exception("MulticastServer. Подходящий сетевой интерфейс не найден.");
            }

            Logger.LogInfo("Сетевой интерфейс был выбран автоматически.");
        }

        Logger.LogInfo($"Multicast вещание будет производиться с сетевого интерфейса {selectedNetworkInterfaceInfo.Description} ({selectedNetworkInterfaceInfo.ServiceName})");
        _networkInterface = selectedNetworkInterfaceInfo.IpAddresses[0];
    }

    /// <summary>
    /// Only touches the cache; the transmitter itself is created on a later DoWork pass.
    /// </summary>
    public void AddChannel(StreamKey monitored, Guid appId)
    {
        _stateManager.Touch(monitored, appId);
    }

    /// <summary>
    /// Removes the stream from the cache only; its transmitter is stopped by a later DoWork pass
    /// once the key is missing from the active streams.
    /// </summary>
    public void MonitoredChannelStartFail(StreamKey monitored)
    {
        lock (_lockObject)
        {
            _stateManager.RemoveStream(monitored);
        }
    }

    public void MonitoredChannelStartFail(Guid channelId, StreamTypes streamType)
    {
        MonitoredChannelStartFail(new StreamKey(channelId, streamType));
    }

    /// <summary>
    /// Iterates the Channels snapshot, so removing streams during the loop cannot disturb the
    /// enumeration.
    /// </summary>
    public void RemoveAllChannels()
    {
        foreach (var monitored in Channels)
        {
            MonitoredChannelStartFail(monitored);
        }
    }

    public void ReleaseChannel(StreamKey monitored, Guid appId)
    {
        _stateManager.AppKeepAlive(monitored, appId);
    }

    /// <summary>
    /// Stopping runs before starting, and both steps work from the same active list. The pause in
    /// finally means each pass ends with 300 ms of sleep, even when it throws.
    /// </summary>
    protected override void DoWork()
    {
        try
        {
            RemoveInvalidMonitoringData();
            var monitoredChannels = _stateManager.GetActiveStreams();
            TransmittersStop(monitoredChannels);
            TransmittersStart(monitoredChannels);
            _stateManager.RemoveEmptyStreams();
        }
        catch (Exception ex)
        {
            ErrorLogger.TraceException(this, ex, "DoWork failed!");
        }
        finally
        {
            System.Threading.Thread.Sleep(300);
        }
    }

    /// <summary>
    /// Only keys without a transmitter in the Channels snapshot are considered, and the check is
    /// repeated under the lock.
    /// </summary>
    private void TransmittersStart(List<StreamKey> monitoredChannels)
    {
        var channelMulticastStarters = monitoredChannels
            .Where(TransmitterStopSelector)
            .ToArray();

        if (!channelMulticastStarters.Any())
        {
            return;
        }

        lock (_lockObject)
        {
            foreach (var channelMonitored in channelMulticastStarters)
            {
                try
                {
                    if (_transmitters.Any(f => f.StreamType == channelMonitored.StreamType && f.ChannelId == channelMonitored.Id))
                    {
                        continue;
                    }

                    var channelConfig = _channelsConfigReader.FindChannelConfig(channelMonitored.Id);

                    if (!channelConfig.ChDef.MulticastEnabled)
                    {
                        continue;
                    }

                    var serverGuid = $"{GetInstanceGuid()} {channelConfig.ChDef.MulticastGroup}";

                    // Video1 uses the next port and every other stream type uses the base port:
                    // with a port of 5000, Video1 goes to 5001 and the rest go to 5000.
                    var channelAndStreamPort = _multicastPort + (channelMonitored.StreamType == StreamTypes.Video1 ? 1 : 0);

                    var transmitter = new UdpTransmitter(
                        channelMonitored.Id,
                        serverGuid,
                        channelConfig.ChDef.MulticastGroup,
                        channelAndStreamPort,
                        LocalIpAddress,
                        channelMonitored.StreamType);
                    // The transmitter is added and subscribed before StartStreaming. If that call
                    // throws, the catch undoes both steps, removes the stream from the cache and
                    // rethrows. A GardalorException is logged below and the loop goes on; any
                    // other exception leaves the loop for DoWork's handler, so the remaining keys
                    // wait for the next pass.
                    _transmitters.Add(transmitter);
                    transmitter.TransmitterDestroyed += TransmitterOnTransmitterDestroyed;
                    try
                    {
                        transmitter.StartStreaming();
                    }
                    catch (Exception)
                    {
                        transmitter.TransmitterDestroyed -= TransmitterOnTransmitterDestroyed;
                        _transmitters.Remove(transmitter);
                        MonitoredChannelStartFail(channelMonitored);
                        throw;
                    }
                    Logger.LogInfo($"Запускаю канал {channelMonitored.Id}, поток {channelMonitored.StreamType}.");
                }
                catch (GardalorException ex)
                {
                    Logger.LogException(ex, "Ошибка при запуске канала на multicast вещание.");
                }
            }
        }
    }

    /// <summary>
    /// True when no transmitter exists yet for the key; TransmittersStart uses it to choose the
    /// keys to start.
    /// </summary>
    private bool TransmitterStopSelector(StreamKey monitored)
    {
        return !Channels.Contains(monitored);
    }

    private void TransmittersStop(List<StreamKey> monitoredChannels)
    {
        // Transmitters whose key is absent from the active list are stopped; active keys without a
        // transmitter are left to TransmittersStart.
        var channelMulticastStoppers = Channels
            .Where(x => !monitoredChannels.Contains(x))
            .ToArray();

        if (!channelMulticastStoppers.Any())
        {
            return;
        }

        lock (_lockObject)
        {
            foreach (var channelInfo in channelMulticastStoppers)
            {
                var transmitter = _transmitters.FirstOrDefault(f => f.StreamType == channelInfo.StreamType && f.ChannelId == channelInfo.Id);
                if (transmitter != null)
                {
                    // Unsubscribing first keeps a TransmitterDestroyed raised during the stop from
                    // reaching the handler. A transmitter that is not running is only removed from
                    // the list.
                    if (transmitter.IsRunning)
                    {
                        transmitter.TransmitterDestroyed -= TransmitterOnTransmitterDestroyed;
                        transmitter.StopStreaming();
                    }

                    _transmitters.Remove(transmitter);

                    Logger.LogInfo($"Останавливаю канал {channelInfo.Id}, поток {channelInfo.StreamType}.");
                }
            }
        }
    }

    private void RemoveInvalidMonitoringData()
    {
        _stateManager.PruneBefore(TimeHelper2.AddMilliseconds(DateTime.UtcNow, -ChannelTimeoutMs));
    }

    /// <summary>
    /// Ignores senders that are not UdpTransmitter. For a transmitter, it removes the stream from
    /// the cache, and DoWork drops the transmitter once its key is no longer active.
    /// </summary>
    private void TransmitterOnTransmitterDestroyed(object sender, EventArgs eventArgs)
    {
        var udpTransmitter = sender as UdpTransmitter;
        if (udpTransmitter == null)
        {
            return;
        }

        MonitoredChannelStartFail(new StreamKey(udpTransmitter.ChannelId, udpTransmitter.StreamType));
    }
}
