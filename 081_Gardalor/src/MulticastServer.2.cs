/*
 * Runs a background loop that keeps a set of multicast stream services in step with the channels
 * that clients currently ask for. AddStream and RemoveStream only register and unregister clients
 * per ChannelKey in the ChannelClientTracker. Each DoWork pass prunes clients against a cutoff 180
 * seconds back, stops services whose key is no longer active, starts services for newly active
 * keys, and drops empty channels from the tracker. _syncRoot guards the _streams list, and
 * StreamSnapshot hands out copied keys. The local interface for every stream is the first address
 * of the adapter chosen in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Config.CameraStreams;

public class MulticastServer : ThreadedWorker
{
    /// <summary>
    /// 180000 ms is 600 DoWork sleeps of 300 ms; PruneExpiredClients repeats this span as the
    /// literal -180000.
    /// </summary>
    public const int StreamTimeoutMs = 180 * 1000; //должно быть кратно 300 миллисекунд

    /// <summary>
    /// Guards _streams, and StopStream also holds it around tracker removal; C# lock is reentrant,
    /// so OnStreamStopped reaching StopStream on the same thread from inside StartNewStreams or
    /// StopObsoleteStreams does not deadlock.
    /// </summary>
    private readonly object _syncRoot;
    private readonly List<MulticastStreamService> _streams;
    private readonly ChannelClientTracker _clientTracker;
    private readonly IChannelsConfigReader _channelsConfigReader;
    private readonly ICameraStreamSettingsProvider _cameraStreamSettingsProvider;
    private readonly String _ipAddress;

    public String IpAddress => _ipAddress;

    /// <summary>
    /// Builds a new list under the lock on each call, so the caller can enumerate it while streams
    /// are added or removed elsewhere.
    /// </summary>
    public List<ChannelKey> StreamSnapshot
    {
        get
        {
            lock (_syncRoot)
            {
                return new List<ChannelKey>(_streams.Select(x => new ChannelKey(x.ChannelId,
                    x.StreamType)));
            }
        }
    }

    public MulticastServer(
        PlatformServicesProvider platformServicesProvider,
        IChannelsConfigReader channelsConfigReader,
        String name,
        String adapterMacAddress,
        ICameraStreamSettingsProvider cameraStreamSettingsProvider)
        : base(name, true)
    {
        _syncRoot = new object();
        _streams = new List<MulticastStreamService>();
        _clientTracker = new ChannelClientTracker();

        if (platformServicesProvider == null)
        {
            throw new ArgumentNullException(nameof(platformServicesProvider));
        }

        if (channelsConfigReader == null)
        {
            throw new ArgumentNullException(nameof(channelsConfigReader));
        }

        _channelsConfigReader = channelsConfigReader;
        _cameraStreamSettingsProvider = cameraStreamSettingsProvider;

        var availableNetworkAdapters = platformServicesProvider.GetNetworkProvider()
            .GetNetworkAdapters();

        NetworkAdapterInfo adapter = null;

        // A configured MAC address is matched case-insensitively. If it is empty or not found, the
        // first adapter in the provider's list is used, and construction fails only when that list
        // is empty.
        if (!string.IsNullOrEmpty(adapterMacAddress))
        {
            adapter = availableNetworkAdapters.FirstOrDefault(c => c.MacAddress.Equals(adapterMacAddress, StringComparison.InvariantCultureIgnoreCase));

            if (adapter == null)
            {
                Logger2.LogError("Не удалось получить сетевой интерфейс записанный в конфигурации.");
            }
        }

        if (adapter == null)
        {
            Logger2.LogInfo("Не задан сетевой интерфейс для multicast вещания. Попытка выбрать интерфейс автоматически.");
            Logger2.LogInfo($"Всего найдено интерфейсов: {availableNetworkAdapters.Count}");

            if (availableNetworkAdapters.Count > 1)
            {
                Logger2.LogError("Внимание! Обнаружено больше 1 сетевого интерфейса, для корректной работы необходимо задать сетевой интерфейс для multicast вещания в конфигураторе.");
            }

            adapter = availableNetworkAdapters.FirstOrDefault();

            if (adapter == null)
            {
                Logger2.LogInfo("Подходящий сетевой интерфейс не найден.");
                throw new Exception("MulticastServer. Подходящий сетевой интерфейс не найден.");
            }

            Logger2.LogInfo("Сетевой интерфейс был выбран автоматически.");
        }

        Logger2.LogInfo($"Multicast вещание будет производиться с сетевого интерфейса {adapter.Description} ({adapter.ServiceName})");
        // Only the first address of the chosen adapter is kept, and it is passed as the local
        // interface to every stream service.
        _ipAddress = adapter.IpAddresses[0];
    }

    /// <summary>
    /// Only records the client in the tracker; the service itself is started by a later DoWork pass
    /// once the key appears among active channels.
    /// </summary>
    public void AddStream(ChannelKey channelDescriptor, Guid safeFrameId)
    {
        _clientTracker.RegisterClient(channelDescriptor, safeFrameId);
    }

    /// <summary>
    /// Leaves _streams untouched: once the key no longer appears among the tracker's active
    /// channels, StopObsoleteStreams on a later pass stops the service and removes it from the
    /// list.
    /// </summary>
    public void StopStream(ChannelKey channelDescriptor)
    {
        lock (_syncRoot)
        {
            _clientTracker.RemoveChannel(channelDescriptor);
        }
    }

    public void StopStream(Guid channelId, StreamTypes streamType)
    {
        StopStream(
            new ChannelKey(channelId, streamType));
    }

    /// <summary>
    /// Iterates a copied snapshot, so each StopStream call cannot change the sequence being
    /// enumerated.
    /// </summary>
    public void StopAllStreams()
    {
        foreach (var desc in StreamSnapshot)
        {
            StopStream(desc);
        }
    }

    public void RemoveStream(ChannelKey channelDescriptor, Guid safeFrameId)
    {
        _clientTracker.UnregisterClient(channelDescriptor, safeFrameId);
    }

    /// <summary>
    /// Each pass prunes, reads the active keys once, stops, starts, then removes empty channels.
    /// Any exception ends the pass early and is logged, and the 300 ms sleep in finally still runs,
    /// so a failing pass repeats at the normal pace.
    /// </summary>
    protected override void DoWork()
    {
        try
        {
            PruneExpiredClients();
            var activeChannels = _clientTracker.GetActiveChannels();
            StopObsoleteStreams(activeChannels);
            StartNewStreams(activeChannels);
            _clientTracker.RemoveEmptyChannels();
        }
        catch (Exception ex)
        {
            ErrorLogger.LogError(this, ex, "DoWork failed!");
        }
        finally
        {
            Thread.Sleep(300);
        }
    }

    /// <summary>
    /// IsNotStreamed takes a fresh snapshot per key outside the lock, so the loop below checks
    /// _streams again under the lock before creating anything.
    /// </summary>
    private void StartNewStreams(List<ChannelKey> activeChannels)
    {
        // ищем каналы для которых требуется начать трансляцию
        // множество требуемых каналов минус множество каналов которые уже транслируются
        ChannelKey[] newChannels = activeChannels
            .Where(IsNotStreamed).ToArray();

        if (!newChannels.Any())
        {
            return;
        }

        lock (_syncRoot)
        {
            foreach (ChannelKey channelDescriptor in newChannels)
            {
                if (_streams.Any(c =>
                    c.StreamType == channelDescriptor.StreamType &&
                    c.ChannelId == channelDescriptor.ChannelId))
                {
                    continue;
                }

                try
                {
                    // Only GardalorException is caught per channel. Any other exception leaves the
                    // loop and is logged by DoWork, and the remaining new channels wait for the
                    // next pass. If OnStart throws, the service is already in _streams, so its key
                    // counts as streamed until it is stopped as obsolete.
                    Gardalor.Config.SecChannel cameraChannelConfig = _channelsConfigReader
                        .FindChannelConfig(channelDescriptor.ChannelId)
                        .ChDef;

                    // A disabled channel is skipped without being recorded, so it is looked up
                    // again on every pass while clients keep it active.
                    if (!cameraChannelConfig.MulticastEnabled)
                    {
                        continue;
                    }

                    String multicastAddress = $"{GetDisplayName()} {cameraChannelConfig.MulticastGroup}";
                    Int32 multicastPort = _cameraStreamSettingsProvider.GetMulticastPort(
                        channelDescriptor.StreamType);

                    MulticastStreamService successStreamService =
                        new MulticastStreamService(
                            channelDescriptor.ChannelId,
                            multicastAddress,
                            cameraChannelConfig.MulticastGroup,
                            multicastPort,
                            IpAddress,
                            channelDescriptor.StreamType);

                    // The stream is added to _streams before OnStart, so a stopped event raised
                    // during start already finds it listed. A GardalorException only skips this
                    // channel.
                    _streams.Add(successStreamService);
                    successStreamService.AddStoppedHandler(OnStreamStopped);
                    successStreamService.OnStart();
                    Logger2.LogInfo($"Запускаю канал {channelDescriptor.ChannelId}, поток {channelDescriptor.StreamType}.");
                }
                catch (GardalorException ex)
                {
                    Logger2.LogException(ex, "Ошибка при запуске канала на multicast вещание.");
                }
            }
        }
    }

    private void StopObsoleteStreams(List<ChannelKey> activeChannels)
    {
        // Keys in the current snapshot that are absent from activeChannels; Contains compares
        // ChannelKey values through their Equals.
        ChannelKey[] obsoleteChannels =
            StreamSnapshot.Where(c => !activeChannels.Contains(c))
                .ToArray();

        if (!obsoleteChannels.Any())
        {
            return;
        }

        lock (_syncRoot)
        {
            foreach (ChannelKey channelDescriptor in obsoleteChannels)
            {
                MulticastStreamService successStreamService =
                    _streams.FirstOrDefault(c =>
                        c.StreamType == channelDescriptor.StreamType &&
                        c.ChannelId == channelDescriptor.ChannelId);

                if (successStreamService != null)
                {
                    // The handler is detached before OnStop so this stop does not come back
                    // through OnStreamStopped into StopStream; a service that is not running is
                    // just dropped from the list.
                    if (successStreamService.IsRunning())
                    {
                        successStreamService.RemoveStoppedHandler(OnStreamStopped);
                        successStreamService.OnStop();
                    }

                    _streams.Remove(successStreamService);
                    Logger2.LogInfo($"Останавливаю канал {channelDescriptor.ChannelId}, поток {channelDescriptor.StreamType}.");
                }
            }
        }
    }

    private void PruneExpiredClients()
    {
        // The cutoff is the current UTC time minus 180000 ms, the same span as StreamTimeoutMs.
        _clientTracker.PruneExpiredClients(
                TimeHelper.AddMilliseconds(
                    DateTime.UtcNow,
                    -180000d));
    }

    /// <summary>
    /// Handles a service that stops on its own: removing its channel from the tracker lets a later
    /// pass drop it from _streams; senders of any other type are ignored.
    /// </summary>
    private void OnStreamStopped(object sender, EventArgs args)
    {
        MulticastStreamService successStreamService = sender as MulticastStreamService;
        if (successStreamService == null)
        {
            return;
        }

        StopStream(
            new ChannelKey(
                successStreamService.ChannelId,
                successStreamService.StreamType));
    }

    private Boolean IsNotStreamed(ChannelKey c)
    {
        return !StreamSnapshot.Contains(c);
    }
}
