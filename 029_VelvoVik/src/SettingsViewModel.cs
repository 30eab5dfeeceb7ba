/*
 * View model behind the settings dialog, built from the stored general and channel settings. It
 * owns one child view model for each and relays two signals from the connection side to the
 * channel side. A retrieved token is handed to the channel side's tree-selection handling, and the
 * outcome of a connection test sets its IsConnected flag.
 */
using GUISDK.Helpers;
using VelvoVik.Settings;


class SettingsViewModel : BaseViewModel
{
    private readonly ConnectionTestViewModel _generalSettingsVm;

    public ConnectionTestViewModel GeneralSettingsVm => _generalSettingsVm;

    private readonly ChannelSpecificSettingsViewModel _channelSettingsVm;

    public ChannelSpecificSettingsViewModel ChannelSettingsVm => _channelSettingsVm;

    public SettingsViewModel(ZallerenGeneralSettings initialGeneralSettings, ZallerenChannelSettings initialChannelSettings)
    {
        _generalSettingsVm = new ConnectionTestViewModel(initialGeneralSettings);

        // Both subscriptions are made in the constructor, so the channel side is updated from the
        // first token or test result onward.
        GeneralSettingsVm.TokenRetrieved += OnGeneralSettingsVmOnTokenRetrieved;

        GeneralSettingsVm.ConnectionTestCompleted += OnGeneralSettingsVmOnConnectionTestCompleted;

        _channelSettingsVm = new ChannelSpecificSettingsViewModel(initialChannelSettings);
    }

    private void OnGeneralSettingsVmOnTokenRetrieved(TokenHolder tokenHolder)
    {
        ChannelSettingsVm.HandleTreeSelection(tokenHolder);
    }

    /// <summary>
    /// b is the connection test outcome and is copied as is, so a failed test marks the channel
    /// side as not connected.
    /// </summary>
    private void OnGeneralSettingsVmOnConnectionTestCompleted(bool b)
    {
        ChannelSettingsVm.IsConnected = b;
    }
}
