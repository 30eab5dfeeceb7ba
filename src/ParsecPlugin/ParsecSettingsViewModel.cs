/*
 * Pairs the general connection settings model with the channel-specific settings model and relays
 * events from the first into the second. Received territory lists rebuild the territory tree,
 * ONVIF access point data initializes the face recognition settings, and ONVIF test connection
 * results set their connected flag. The constructor subscribes to these three events, and Dispose
 * unsubscribes from them before disposing both child models.
 */
using GUISDK.Helpers;
using ParsecPlugin.Settings.ChannelSpecificSettings;
using ParsecPlugin.Settings.GeneralSettings;
using System;
using System.Collections.Generic;

namespace ParsecPlugin
{
    internal class ParsecSettingsViewModel : BaseViewModel, IDisposable
    {
        private readonly ParsecGeneralSettingsViewModel _generalConnectionSettingsVm;

        private readonly ChannelSpecificSettingsViewModel _channelSpecificSettingsVm;
        /// <summary>
        /// Both child models are created before subscribing, because every handler forwards
        /// straight to the channel settings model.
        /// </summary>
        public ParsecSettingsViewModel(ParsecGeneralConnectionSettings generalConnectionSettings,
           ParsecChannelSpecificSettings channelSpecificSettings)
        {
            _generalConnectionSettingsVm = new ParsecGeneralSettingsViewModel(generalConnectionSettings);

            _channelSpecificSettingsVm = new ChannelSpecificSettingsViewModel(channelSpecificSettings);

            GeneralConnectionSettingsVm.SessionStatusesReceived += HandleTerritoriesDownloaded;

            GeneralConnectionSettingsVm.OnvifConnectionSettingsVm.NotifyInfoCommandCreator += HandleOnvifDataReceived;

            GeneralConnectionSettingsVm.OnvifConnectionSettingsVm.NotifyTestConnectionStatus += HandleOnvifConnectionStateChanged;
        }

        public ParsecGeneralSettingsViewModel GeneralConnectionSettingsVm => _generalConnectionSettingsVm;
        
        public ChannelSpecificSettingsViewModel ChannelSpecificSpecificSettings => _channelSpecificSettingsVm;

        public void Dispose()
        {
            // The handlers are detached first so that nothing raised while the children dispose
            // reaches the channel settings model.
            GeneralConnectionSettingsVm.SessionStatusesReceived -= HandleTerritoriesDownloaded;

            GeneralConnectionSettingsVm.OnvifConnectionSettingsVm.NotifyInfoCommandCreator -= HandleOnvifDataReceived;

            GeneralConnectionSettingsVm.OnvifConnectionSettingsVm.NotifyTestConnectionStatus -= HandleOnvifConnectionStateChanged;

            GeneralConnectionSettingsVm.Dispose();

            ChannelSpecificSpecificSettings.Dispose();
        }

        /// <summary>
        /// UpdateTerritories caches the nodes and rebuilds the tree, so this depends on the view
        /// already having passed its tree to the channel settings model.
        /// </summary>
        private void HandleTerritoriesDownloaded(IList<TreeItemTerritory> territoryNodes)
        {
            ChannelSpecificSpecificSettings.UpdateTerritories(territoryNodes);
        }

        private void HandleOnvifConnectionStateChanged(bool isConnected)
        {
            ChannelSpecificSpecificSettings.FaceRecognitionChannelSettingsVm.IsConnected = isConnected;
        }

        private void HandleOnvifDataReceived(AccessPointList data)
        {
            ChannelSpecificSpecificSettings.FaceRecognitionChannelSettingsVm.Initialize(data);
        }
    }
}
