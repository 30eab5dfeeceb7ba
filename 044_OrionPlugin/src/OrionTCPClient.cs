/*
 * Narrows a shared stream of access events down to one channel. CreateAsync gets a SettingsCache
 * for the general settings and resource, and the constructor subscribes to its Changed event. Each
 * event whose device item id is in the channel's selected readers, loops or relays is raised again
 * through ChannelEventRaised. Dispose unsubscribes and then calls SettingsCache.Release.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MacroscopSDK;
using OrionPlugin.Settings;

internal class OrionTcpClient : IDisposable
{
    private readonly SettingsCache _orionTcpChannelMaintaining;
    private readonly OrionChannelSettings _orionChannelSettings;

    private OrionTcpClient(SettingsCache orionTcpChannelMaintaining,
        OrionChannelSettings orionChannelSettings)
    {
        _orionTcpChannelMaintaining = orionTcpChannelMaintaining;
        _orionChannelSettings = orionChannelSettings;
        _orionTcpChannelMaintaining.Changed += OnTcpNotifyReceived;
    }

    public event Action<AccessEventRecord> ChannelEventRaised;

    public static async Task<OrionTcpClient> CreateAsync(OrionGeneralSettings generalSettings,
        OrionChannelSettings orionChannelSettings, OrionClientWrapper resource)
    {
        var orionTcpChannelMaintaining =
            await SettingsCache.GetOrCreateAsync(generalSettings, resource);
        var orionTcpClient = new OrionTcpClient(orionTcpChannelMaintaining, orionChannelSettings);
        return orionTcpClient;
    }

    public void Dispose()
    {
        // Unsubscribing first stops events from reaching this instance once the cache is released.
        _orionTcpChannelMaintaining.Changed -= OnTcpNotifyReceived;
        SettingsCache.Release();
    }

    private void OnTcpNotifyReceived(AccessEventRecord notify)
    {
        if (!IsNotifyRelevant(notify))
            return;

        ChannelEventRaised?.Invoke(notify);
    }

    private bool IsNotifyRelevant(AccessEventRecord notify)
    {
        // An id counts if it appears in any of the three selected lists, and an event that matches
        // none is dropped without notice.
        return _orionChannelSettings.SelectedReaderIds.Contains(notify.DeviceItemId) ||
               _orionChannelSettings.SelectedLoopIds.Contains(notify.DeviceItemId) || 
               _orionChannelSettings.SelectedRelayIds.Contains(notify.DeviceItemId);
    }
}
