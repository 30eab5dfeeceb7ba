/*
 * Runs one multicast sender per channel stream that clients subscribe to. Clients are added to and
 * removed from a tracker. Each RefreshChannels pass prunes clients older than a 180 s cutoff,
 * compares the tracker's active channels with the running senders, stops the ones no longer wanted
 * and starts the new ones, then drops empty channels and sleeps 300 ms. The sender list is shared
 * and guarded by _syncRoot. A sender that stops by itself calls OnSenderStopped, which removes its
 * channel from the tracker. The constructor picks the network adapter whose first IP address every
 * sender broadcasts from.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using Gardalor;
using ChannelSubscription = ChannelStreamKey;

public class MulticastServer : AgentBase
{
    /// <summary>
    /// 180 * 1000 = 180000 ms, three minutes; RemoveExpiredSubscriptions subtracts it from the
    /// current UTC time to get the pruning cutoff.
    /// </summary>
    public const Int32 ExpirationWindowMs = 180 * 1000;
    /// <summary>
    /// Guards _senders, and the tracker call made in Unsubscribe.
    /// </summary>
    readonly Object _syncRoot;
    /// <summary>
    /// Holds at most one running sender per channel and stream type pair, because StartNewChannels
    /// skips a pair that is already present.
    /// </summary>
    readonly List<MulticastSender> _senders;
    /// <summary>
    /// Records which clients want which channel streams; its active channels decide which senders
    /// should be running.
    /// </summary>
    readonly ChannelClientTracker _registry;
    /// <summary>
    /// VideoAudio streams go out on the next port up; every other stream type uses this port
    /// itself.
    /// </summary>
    readonly Int32 _basePort;
    readonly String _localAddress;

    public String LocalAddress
    {
        get
        {
            return _localAddress;
        }
    }

    public List<ChannelSubscription> ActiveSubscriptions
    {
        get
        {
            lock (_syncRoot)
            {
                // Builds a fresh snapshot under the lock, so callers can iterate it while senders
                // are added or removed. Each read allocates a new list.
                return new List<ChannelSubscription>(_senders.Select(sender => new ChannelSubscription(sender.ChannelId, sender.StreamType)));
            }
        }
    }

    public MulticastServer(String name, String configuredMacAddress, Int32 basePort)
        : base(name, true)
    {
        _syncRoot = new Object();
        _senders = new List<MulticastSender>();
        _registry = new ChannelClientTracker();

        var macAddress = configuredMacAddress;
        _basePort = basePort;

        // Попробуем найти NetworkInterface, определённый в конфигурации
        var infaces = ChannelDirectory.GetInstance().GetLocalHost().GetNetworkAdapters();
        NetworkAdapterInfo iface = null;
        // A configured MAC is matched without regard to case. A miss is logged and then falls
        // through to the automatic choice below.
        if (!String.IsNullOrEmpty(macAddress))
        {
            iface = infaces.FirstOrDefault(adapter => adapter.MacAddress.Equals(macAddress, StringComparison.InvariantCultureIgnoreCase));
            if (iface == null) Logger.LogError("Не удалось получить сетевой интерфейс записанный в конфигурации.");
        }

        // Если конфигурация не задана - попробуем автоматически определить
        if (iface == null)
        {
            Logger.LogInfo("Не задан сетевой интерфейс для multicast вещания. Попытка выбрать интерфейс автоматически.");
            Logger.LogInfo($"Всего найдено интерфейсов: {infaces.Count}");
            if (infaces.Count > 1)
                Logger.LogError("Внимание! Обнаружено больше 1 сетевого интерфейса, для корректной работы необходимо задать сетевой интерфейс для multicast вещания в конфигураторе.");

            // Without a match or a configured MAC, the first adapter found is taken. When no
            // adapter exists at all, the constructor throws.
            iface = infaces.FirstOrDefault();
            if (iface == null)
            {
                Logger.LogInfo("Подходящий сетевой интерфейс не найден.");
                throw new Exception("MulticastServer. Подходящий сетевой интерфейс не найден.");
            }
            else Logger.LogInfo("Сетевой интерфейс был выбран автоматически.");
        }
        Logger.LogInfo($"Multicast вещание будет производиться с сетевого интерфейса {iface.Description} ({iface.ServiceName})");
        // Only the adapter's first IP address is used, and it becomes the source address for every
        // sender.
        _localAddress = iface.IpAddresses[0];
    }

    public void AddSubscriber(ChannelSubscription subscription, Guid clientId)
    {
        // Only records the client. A sender for the pair starts on the next RefreshChannels pass,
        // and only if the channel is multicast-enabled.
        _registry.RegisterClient(subscription, clientId);
    }

    public void Unsubscribe(ChannelSubscription subscription)
    {
        // Drops the whole channel, with all its clients, from the tracker. The running sender is
        // stopped later, when StopRemovedChannels no longer finds the pair active.
        lock (_syncRoot)
            _registry.RemoveChannel(subscription);
    }

    public void Unsubscribe(Guid channelId, StreamTypes streamType)
    {
        Unsubscribe(new ChannelSubscription(channelId, streamType));
    }

    public void UnsubscribeAll()
    {
        // пробежимся по копии списка, и остановим все потоки:
        foreach (var pair in ActiveSubscriptions.Union(_registry.GetActiveChannels()).ToList())
            Unsubscribe(pair);
    }

    public void ReleaseSubscriber(ChannelSubscription subscription, Guid clientId)
    {
        // Removes this one client; the sender keeps running as long as the tracker still reports
        // the channel as active.
        _registry.UnregisterClient(subscription, clientId);
    }

    protected override void RefreshChannels()
    {
        try
        {
            // Pruning runs before the active channels are read, so channels left without live
            // clients can be stopped in this same pass.
            RemoveExpiredSubscriptions();

            var enabledChannelPairs = _registry.GetActiveChannels();

            // Both steps compare the same list with the current senders. Stopping first removes
            // senders whose pairs left the list before any new sender is created.
            StopRemovedChannels(enabledChannelPairs);
            StartNewChannels(enabledChannelPairs);

            _registry.RemoveEmptyChannels();
        }
        finally
        {
            // The sleep sits in finally so passes stay 300 ms apart even when a step throws; the
            // exception still propagates after the sleep.
            Thread.Sleep(300);
        }
    }

    void StartNewChannels(List<ChannelSubscription> subscriptions)
    {
        // Picks the tracker pairs that have no running sender. ActiveSubscriptions is rebuilt for
        // every candidate, and each pair is checked again against _senders under the lock.
        var newSubscriptions = subscriptions.Where(candidate => !ActiveSubscriptions.Contains(candidate)).ToArray();
        if (!newSubscriptions.Any()) return;

        lock (_syncRoot)
        {
            foreach (var item in newSubscriptions)
            {
                var subscription = item;
                if (_senders.Any(existing => existing.StreamType == subscription.StreamType && existing.ChannelId == subscription.ChannelId)) continue;

                try
                {
                    var channel = ServerContext.Config.ChannelsConfig.GetChannel(subscription.ChannelId);
                    // A channel that is not multicast-enabled stays in the tracker, so it is
                    // looked up again on every pass.
                    if (!channel.MulticastEnabled)
                        continue;
                    var senderName = String.Format("{0} {1}", GetAgentName(), channel.MulticastGroup);
                    // With a base port of 5000, a VideoAudio stream gets 5001 and any other stream
                    // type gets 5000.
                    var port = _basePort + (subscription.StreamType == StreamTypes.VideoAudio ? 1 : 0);
                    var newSender = new MulticastSender(subscription.ChannelId, senderName, channel.MulticastGroup, port, LocalAddress, subscription.StreamType);
                    // The sender is listed and its handler attached before OnStart, so a sender
                    // that stops right away still reaches OnSenderStopped.
                    _senders.Add(newSender);
                    newSender.AddStoppedHandler(OnSenderStopped);
                    newSender.OnStart();
                    Logger.LogInfo($"Запускаю канал {subscription.ChannelId}, поток {subscription.StreamType}.");
                }
                catch (GardalorException e)
                {
                    Logger.LogException(e, "Ошибка при запуске канала на multicast вещание.");
                }
            }
        }
    }

    void StopRemovedChannels(List<ChannelSubscription> subscriptions)
    {
        // Running senders whose pair no longer appears in the tracker's active list.
        var removedSubscriptions = ActiveSubscriptions.Where(candidate => !subscriptions.Contains(candidate)).ToArray();
        if (!removedSubscriptions.Any())
            return;

        lock (_syncRoot)
        {
            foreach (var item in removedSubscriptions)
            {
                var subscription = item;
                var sender = _senders.FirstOrDefault(existing => existing.StreamType == subscription.StreamType && existing.ChannelId == subscription.ChannelId);
                if (sender != null)
                {
                    // Detached first so that stopping on purpose does not call Unsubscribe
                    // again through OnSenderStopped. A sender that failed or stopped by itself
                    // is stopped too, so its socket is closed.
                    sender.RemoveStoppedHandler(OnSenderStopped);
                    sender.OnStop();
                    _senders.Remove(sender);
                    Logger.LogInfo($"Останавливаю канал {subscription.ChannelId}, поток {subscription.StreamType}.");
                }
            }
        }
    }

    void RemoveExpiredSubscriptions()
    {
        // For example, a pass at 12:03:00 UTC uses 12:00:00 UTC as the cutoff.
        _registry.PruneExpiredClients(DateTime.UtcNow.AddMilliseconds(-ExpirationWindowMs));
    }

    void OnSenderStopped(Object sender, EventArgs args)
    {
        // Events from anything other than a MulticastSender are ignored.
        var multicastSender = sender as MulticastSender;
        if (multicastSender == null)
            return;
        // This only updates the tracker. The next pass finds the pair inactive and then stops and
        // removes the sender.
        Unsubscribe(new ChannelSubscription(multicastSender.ChannelId, multicastSender.StreamType));
    }

    bool IsNotActive(ChannelSubscription subscription)
    {
        return !ActiveSubscriptions.Contains(subscription);
    }
}
