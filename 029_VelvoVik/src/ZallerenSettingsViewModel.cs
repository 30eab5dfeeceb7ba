/*
 * Root view model of the settings window, pairing a connection-test view model for the general
 * settings with a channel settings view model. It forwards connection-test events: a received
 * token container initializes the channel side, and test completion sets its connected state.
 */
using GUISDK.Helpers;
using VelvoVik.Settings;

internal class ZallerenSettingsViewModel : BaseViewModel
{
    private readonly ZallerenConnectionTestViewModel generalSettingsVm;
    private readonly ZallerenChannelSettingsViewModel channelSettingsVm;

    public ZallerenSettingsViewModel(ZallerenGeneralSettings generalSettings, ZallerenChannelSettings channelSettings)
    {
        this.generalSettingsVm = new ZallerenConnectionTestViewModel(generalSettings);
        this.generalSettingsVm.RestResponseReceived += OnChangedStateChannel;
        this.generalSettingsVm.ConnectionTestsCompleted += OnActiveStateConnection;

        channelSettingsVm = new ZallerenChannelSettingsViewModel(channelSettings);

    }

    public ZallerenConnectionTestViewModel GeneralSettingsVm => this.generalSettingsVm;

    public ZallerenChannelSettingsViewModel ChannelSettingsVm => this.channelSettingsVm;

    /// <summary>
    /// Runs on every REST response the connection test reports, so the channel view model may be
    /// initialized more than once.
    /// </summary>
    private void OnChangedStateChannel(TokenContainer tokenContainer)
    {
        this.ChannelSettingsVm.Initialize(tokenContainer);
    }

    private void OnActiveStateConnection(bool isConnected)
    {
        ChannelSettingsVm.IsConnected = isConnected;
    }
}
