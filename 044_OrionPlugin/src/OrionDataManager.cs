using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using OrionPlugin.Settings;

/// <summary>
/// The events of one channel: polls the shared Orion client's events (OrionEventPoller) and raises those of the
/// loops, readers and relays chosen in the channel's settings.
/// </summary>
internal class OrionDataManager : IDisposable
{
    private readonly OrionChannelSettings _channelSettings;
    private readonly OrionEventPoller _poller;

    private OrionDataManager(OrionChannelSettings channelSettings, OrionClientWrapper client)
    {
        _channelSettings = channelSettings;
        _poller = OrionEventPoller.CreateAndStart(client);
        _poller.EventReceived += OnEventReceived;
    }

    public event Action<AccessEventRecord> ChannelEventRaised;

    public static Task<OrionDataManager> CreateAsync(OrionGeneralSettings generalSettings, OrionChannelSettings channelSettings, OrionClientWrapper client)
    {
        return Task.FromResult(new OrionDataManager(channelSettings, client));
    }

    public void Dispose()
    {
        _poller.EventReceived -= OnEventReceived;
        _poller.Dispose();
    }

    private void OnEventReceived(AccessEventRecord record)
    {
        if (SelectedIds(record.OrionEvent.ItemType)?.Contains(record.DeviceItemId) == true)
            ChannelEventRaised?.Invoke(record);
    }

    private List<int> SelectedIds(string itemType)
    {
        switch (itemType)
        {
            case OrionClientFactory.LoopChannelId: return _channelSettings.SelectedLoopIds;
            case OrionClientFactory.ObjectTypeReader: return _channelSettings.SelectedReaderIds;
            case OrionClientFactory.ObjectTypeRelay: return _channelSettings.SelectedRelayIds;
            default: return null;
        }
    }
}
