/*
 * Passes on events and alarms from a ProWatchEventForwarder only when their logical device is in
 * the channel's filter. The async factory creates the forwarder first, and the constructor then
 * subscribes to both of its streams. Each item is checked by CanEventPassFilter and re-raised
 * through the matching event. Dispose detaches both handlers and disposes the forwarder.
 */
using TelreVan.ProWatchDataObjects;
using TelreVan.Settings;
using System;
using System.Threading.Tasks;

internal class ProWatchChannelFilter : IDisposable
{
    #region Private Fields

    private readonly ProWatchEventForwarder _proWatchClient;
    private readonly ProWatchChannelSettings _channelSettings;

    #endregion

    #region Events

    public event Action<PwEvent> EventReceived;
    public event Action<PwEvent> AlarmReceived;

    #endregion

    #region Constructors

    private ProWatchChannelFilter(ProWatchEventForwarder proWatchClient, ProWatchChannelSettings channelSettings)
    {
        _proWatchClient = proWatchClient;
        _channelSettings = channelSettings;
        _proWatchClient.AlarmReceived += HandleProwatchAlarm;
        _proWatchClient.EventReceived += HandleProwatchEvent;
    }

    #endregion

    #region Public Methods

    public static async Task<ProWatchChannelFilter> CreateFilterAsync(ProWatchGeneralSettings generalSettings, ProWatchChannelSettings channelSettings)
    {
        var proWatchClient = await ProWatchEventForwarder.CreateAsync(generalSettings);
        return new ProWatchChannelFilter(proWatchClient, channelSettings);
    }

    /// <summary>
    /// The filter owns the forwarder its factory created, so it disposes it too.
    /// </summary>
    public void Dispose()
    {
        _proWatchClient.AlarmReceived -= HandleProwatchAlarm;
        _proWatchClient.EventReceived -= HandleProwatchEvent;
        _proWatchClient.Dispose();
    }


    #endregion

    #region Private Methods

    private void HandleProwatchEvent(PwEvent pwEvent)
    {
        if (!CanEventPassFilter(pwEvent))
        {
            return;
        }

        EventReceived?.Invoke(pwEvent);
    }

    private void HandleProwatchAlarm(PwEvent pwEvent)
    {
        if (!CanEventPassFilter(pwEvent))
        {
            return;
        }

        AlarmReceived?.Invoke(pwEvent);
    }

    private bool CanEventPassFilter(PwEvent pwEvent)
    {
        // An empty ID set disables filtering. Otherwise only matching LogDevIDs pass, so the set
        // {L1} passes an event from L1 and drops one from L2.
        if (_channelSettings.FilteredLogicalDeviceIds.Count == 0)
        {
            return true;
        }

        return _channelSettings.FilteredLogicalDeviceIds.Contains(pwEvent.LogicalDevice.LogDevID);
    }

    #endregion
}
