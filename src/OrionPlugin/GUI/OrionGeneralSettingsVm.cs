/*
 * Composes the connection tab and channel tab view models from stored settings and wires them
 * together. A connection test result toggles the channel tab's connected flag, and a newly loaded
 * loop list rebuilds its tree. Dispose detaches both handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using GUISDK;
using OrionPlugin.Settings;
using OrionWsdlService;
using GUISDK.Helpers;
using Localization;

namespace OrionPlugin.GUI
{
    internal class OrionGeneralSettingsVm : IDisposable
    {
        public OrionGeneralSettingsVm(OrionGeneralSettings generalSettings, OrionChannelSettings channelSettings)
        {
            GeneralSettingsVm = new GeneralSettingsVm(generalSettings.Address, generalSettings.Login,
                generalSettings.Password, generalSettings.IsSecureConnectionEnabled);
            ChannelSettingsVm = new ChannelSettingsVm(channelSettings.SelectedLoopIds, channelSettings.SelectedReaderIds,
                channelSettings.SelectedRelayIds, channelSettings.IsTwoFactorVerificationEnabled);

            // These subscriptions let GeneralSettingsVm's events hold a reference to this object,
            // so Dispose must run to release them.
            GeneralSettingsVm.ConnectionStateChanged += OnConnectionStateChanged;
            GeneralSettingsVm.LoopsChanged += OnLoopsChanged;
        }


        /// <summary>Vm для вкладки с настройками соединения </summary>
        public GeneralSettingsVm GeneralSettingsVm { get; }

        /// <summary>Vm для вкладки с настройками каналов </summary>
        public ChannelSettingsVm ChannelSettingsVm { get; }

        public void Dispose()
        {
            GeneralSettingsVm.LoopsChanged -= OnLoopsChanged;
            GeneralSettingsVm.ConnectionStateChanged -= OnConnectionStateChanged;
        }

        private void OnConnectionStateChanged(ConnectionTestStatus testStatus)
        {
            // Only TestSuccessful marks the channels as connected; DevicesLoading and every other
            // status clear the flag.
            ChannelSettingsVm.IsConnected = testStatus == ConnectionTestStatus.TestSuccessful;
        }

        private void OnLoopsChanged(List<IZoneMinimal> loops)
        {
            // The tree rebuild is passed through the dispatcher whenever the loops event arrives
            // off the UI thread.
            GUISDK.Helpers.Invoking.BeginInvokeIfRequired(() => ChannelSettingsVm.CreateTreeDataFromObjects(loops));
        }
    }
}
