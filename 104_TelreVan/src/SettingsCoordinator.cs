using System;
using TelreVan.ProWatchDataObjects;
using TelreVan.Settings;
using GUISDK.Helpers;

/// <summary>
/// Owns both dialog view models and links them: a connection test result and received devices flow
/// to the channel view model.
/// </summary>
class SettingsCoordinator : IDisposable
{
    private readonly ConnectionTestViewModel _generalSettingsVm;
    public ConnectionTestViewModel GeneralSettingsVm => _generalSettingsVm;

    private readonly ChannelSettingsViewModel _channelSettingsVm;
    public ChannelSettingsViewModel ChannelSettingsVm => _channelSettingsVm;

    public SettingsCoordinator(ProWatchGeneralSettings generalSettings, ProWatchChannelSettings channelSettings)
    {
        _generalSettingsVm = new ConnectionTestViewModel(generalSettings);
        _channelSettingsVm = new ChannelSettingsViewModel(channelSettings);

        _generalSettingsVm.LogicalDevicesReceived += HandleLogicalDevicesReceived;
        _generalSettingsVm.ConnectionTestCompleted += SetConnection;
    }

    /// <summary>
    /// Handlers are detached before disposing so no callback reaches a disposed view model.
    /// </summary>
    public void Dispose()
    {
        _generalSettingsVm.LogicalDevicesReceived -= HandleLogicalDevicesReceived;
        _generalSettingsVm.ConnectionTestCompleted -= SetConnection;

        GeneralSettingsVm.Dispose();
        ChannelSettingsVm.Dispose();
    }

    private void SetConnection(bool isConnected)
    {
        ChannelSettingsVm.IsConnected = isConnected;
    }

    /// <summary>
    /// Devices may arrive on a background thread, so the update is marshalled to the UI thread.
    /// </summary>
    private void HandleLogicalDevicesReceived(PwLogDev[] devs)
    {
        Invoking.BeginInvokeIfRequired(() => ChannelSettingsVm.InitializeLogicalDevicesFilter(devs));
    }
}
