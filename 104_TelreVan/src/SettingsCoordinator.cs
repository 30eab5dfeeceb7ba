/*
 * Links the two view models that the settings window uses. The outcome of a connection test sets
 * whether the channel view model counts as connected. Logical devices fetched on the general side
 * become the device filter on the channel side. Dispose unsubscribes and then disposes both view
 * models.
 */
using System;
using TelreVan.ProWatchDataObjects;
using TelreVan.Settings;
using GUISDK.Helpers;

class SettingsCoordinator : IDisposable
{
    private readonly ProWatchConnectionTestViewModel _generalSettingsVm;
    public ProWatchConnectionTestViewModel GeneralSettingsVm => _generalSettingsVm;

    private readonly ProWatchChannelSettingsViewModel _channelSettingsVm;
    public ProWatchChannelSettingsViewModel ChannelSettingsVm => _channelSettingsVm;

    public SettingsCoordinator(ProWatchGeneralSettings generalSettings, ProWatchChannelSettings channelSettings)
    {
        _generalSettingsVm = new ProWatchConnectionTestViewModel(generalSettings);
        _channelSettingsVm = new ProWatchChannelSettingsViewModel(channelSettings);

        _generalSettingsVm.LogicalDevicesReceived += HandleLogicalDevicesReceived;
        _generalSettingsVm.ConnectionTestCompleted += SetConnection;
    }

    public void Dispose()
    {
        // Handlers are removed before the view models are disposed, so no late event reaches a
        // disposed channel view model.
        _generalSettingsVm.LogicalDevicesReceived -= HandleLogicalDevicesReceived;
        _generalSettingsVm.ConnectionTestCompleted -= SetConnection;

        GeneralSettingsVm.Dispose();
        ChannelSettingsVm.Dispose();
    }

    private void SetConnection(bool isConnected)
    {
        ChannelSettingsVm.IsConnected = isConnected;
    }

    private void HandleLogicalDevicesReceived(PwLogDev[] devs)
    {
        Invoking.BeginInvokeIfRequired(() => ChannelSettingsVm.InitializeLogicalDevicesFilter(devs));
    }
}
