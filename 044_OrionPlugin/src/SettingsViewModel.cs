/*
 * Pairs the general and channel settings view models and forwards connection-test results from the
 * first to the second. A TestSuccessful status marks the channel side as connected, and loaded
 * devices are passed to BuildDeviceTree through Invoking.BeginInvokeIfRequired. Dispose only
 * detaches the two handlers added in the constructor.
 */
using GUISDK.Helpers;
using OrionPlugin.GUI;
using OrionPlugin.Settings;
using System;
using System.Collections.Generic;

#nullable enable

internal class SettingsViewModel : IDisposable
{
	public GeneralSettingsViewModel GeneralSettingsVm { get; }

	public OrionChannelSettingsViewModel ChannelSettingsVm { get; }

	public SettingsViewModel(OrionGeneralSettings generalSettings, OrionChannelSettings channelSettings)
	{
		GeneralSettingsVm = new GeneralSettingsViewModel(generalSettings.Address, generalSettings.Login, generalSettings.Password, generalSettings.IsSecureConnectionEnabled);
		ChannelSettingsVm = new OrionChannelSettingsViewModel(channelSettings.SelectedLoopIds, channelSettings.SelectedReaderIds, channelSettings.SelectedRelayIds, channelSettings.IsTwoFactorVerificationEnabled);
		GeneralSettingsVm.ConnectionTestStatusChanged += GeneralSettingsVm_ConnectionTestStatusChanged;
		GeneralSettingsVm.DevicesLoaded += GeneralSettingsVm_DevicesLoaded;
	}

	public void Dispose()
	{
		GeneralSettingsVm.DevicesLoaded -= GeneralSettingsVm_DevicesLoaded;
		GeneralSettingsVm.ConnectionTestStatusChanged -= GeneralSettingsVm_ConnectionTestStatusChanged;
	}

	private void GeneralSettingsVm_ConnectionTestStatusChanged(ConnectionTestStatus obj)
	{
		// Every other status, including WrongAuth and all error statuses, sets IsConnected to
		// false.
		ChannelSettingsVm.IsConnected = obj == ConnectionTestStatus.TestSuccessful;
	}

	private void GeneralSettingsVm_DevicesLoaded(List<SectionDevices> obj)
	{
		// The tree is built through BeginInvokeIfRequired rather than directly on the thread that
		// raised DevicesLoaded.
		Invoking.BeginInvokeIfRequired(delegate
		{
			ChannelSettingsVm.BuildDeviceTree(obj);
		});
	}
}
