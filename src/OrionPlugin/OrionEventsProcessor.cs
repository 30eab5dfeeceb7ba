/*
 * Connects the Orion integration to the event-processing host and turns what Orion reports into
 * host events. Start opens a shared Orion service and a pusher across two awaits and attaches
 * handlers, and Stop cancels that work, releases the shared service and detaches the handlers. The
 * volatile flags and the cancellation source are the state the two methods share. Summary events
 * become OrionEvent objects and door-opened reports become OrionDoorOpenedEvent objects, and a
 * modal dialog edits the settings.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

using Gardalor;
using Gardalor.RealTimeFrameProviding;

using CommonTools.Log;
using CommonTools.Tools.LocalValueHolder;
using CommonTools.Tools.SharedResource;

using GUISDK;
using GUISDK.TransferedClasses;

using FaceRecognition.Common.DataTypes;

using Localization;

using OrionIntegration.ViewModels;

using OrionModulePlugin;
using OrionModulePlugin.Settings;

using OrionPlugin.Service;
using OrionPlugin.Settings;

using OrionWsdlService;

namespace OrionPlugin
{
    [Guid("B8DB5BC2-3D5F-4C4E-8774-0F09238290D8")]
    [PluginGUILocalizedName(key: "Plugins.Integration.Orion.OrionIntegration")]
    [PluginHasSettings]
    internal class OrionEventsProcessor : EventProcessor
    {
        /// <summary>
        /// Declared async void, so callers cannot await it or see its failures; every exception is
        /// caught and logged here, and the method may still be running when Stop is called.
        /// </summary>
        public override async void StartRealTimeEventProcessing(PluginSettings pluginSettings)
        {
            try
            {
                if (pluginSettings.generalSettings == null || pluginSettings.channelSpecificSettings == null)
                {
                    PluginLog.Logger.LogError("An error occured while initialize Orion plugin. Empty configuration..");
                    return;
                }

                // Set before any await so that a Stop call arriving during initialization still
                // cancels the token and releases the shared resource; without it Stop would return
                // early.
                _isPusherInitialized = true;

                var orionGeneralSettings = (OrionGeneralSettings)pluginSettings.generalSettings;
                var orionChannelSettings = (OrionChannelSettings)pluginSettings.channelSpecificSettings;

                // Created even when two-factor verification is off, because its authorization
                // event is subscribed to the service further down in every case.
                _twoFactorVerificationEventHandler = new EventsCacheForVerification();

                if (orionChannelSettings.IsTwoFactorVerificationEnabled)
                {
                    PluginLog.Logger.LogInfo(
                        $"{nameof(OrionEventsProcessor)}. Starting two factor verification");
                    OnChannelEventReceived += _twoFactorVerificationEventHandler.ProcessChannelEvent;
                }

                _cancellationTokenSource = new CancellationTokenSource();

                // Gets the service from the shared holder for these general settings; Stop pairs
                // this with RemoveConsumer on the same holder.
                _sharedService = await SharedResourceHolder<OrionWsdlService.OrionServiceProxy, OrionGeneralSettings, OrionServiceKey>
                    .Instance.GetResourceAsync(orionGeneralSettings, _cancellationTokenSource.Token);

                // If Stop cancelled while the await was pending, this throws before any handler is
                // attached and lands in the OperationCanceledException branch.
                _cancellationTokenSource.Token.ThrowIfCancellationRequested();

                _twoFactorVerificationEventHandler.OnOrionAuthorizationEvent += _sharedService.ProcessOrionSkippedVerificationEvent;

                _pusher = await PusherOrion.CreateAsync(orionGeneralSettings,
                                                        orionChannelSettings,
                                                        _sharedService);

                _pusher.OnOrionEventReceived += PusherOnOrionEventReceived;
                // Door-opened events from the shared service become surveillance events. This
                // handler is detached in the stop method.
                _sharedService.OnOrionDoorOpened += EventsCacheForVerificationOnOnOrionAuthorizationEvent;

                PluginLog.Logger.LogInfo($"Initialized {nameof(OrionEventsProcessor)}");
            }
            catch (OperationCanceledException e)
            {
                // Cancellation caused by Stop during initialization is logged only at debug level,
                // unlike the other failures below.
                PluginLog.Logger.LogDebugException(e, $"Orion settings have been reset. Reinitialize Orion plugin.");
            }
            catch (Exception ex)
            {
                PluginLog.Logger.LogException(ex, "An error occured while initialize plugin");
            }
        }

        /// <summary>
        /// Fills missing settings with defaults, edits them in a modal dialog and returns the
        /// object to keep; on cancel or on an exception the caller gets the input back, possibly
        /// with those defaults already filled in.
        /// </summary>
        public override PluginSettings SetSettings(PluginSettings pluginSettings)
        {
            try
            {
                if (pluginSettings.generalSettings == null)
                    pluginSettings.generalSettings = new OrionGeneralSettings();

                var deviceSettings = (OrionGeneralSettings)pluginSettings.generalSettings;

                if (pluginSettings.channelSpecificSettings == null)
                    pluginSettings.channelSpecificSettings = new OrionChannelSettings();

                var deviceChannelSettings = (OrionChannelSettings)pluginSettings.channelSpecificSettings;

                var settingsViewModel =
                    new PluginSettingsViewModel(deviceSettings, deviceChannelSettings);

                var settingsRaspberryWindow = new PluginSettingsWindow(settingsViewModel)
                {
                    Owner = GUISDK.Helpers.AncestorHelper.FindActiveWindow(),
                };

                bool? result = settingsRaspberryWindow.ShowDialog();

                if (result == true)
                {
                    // On OK the general settings are always replaced, while the channel settings
                    // are replaced only if the channel view model reports IsConnected; otherwise
                    // the previous channel settings stay.
                    pluginSettings.generalSettings = settingsViewModel.GeneralSettingsVm.ToSettingsModel();

                    if (settingsViewModel.ChannelSettingsVm.IsConnected)
                    {
                        pluginSettings.channelSpecificSettings = settingsViewModel.ChannelSettingsVm.ToSettingsModel();
                    }
                }

                return pluginSettings;
            }
            catch (Exception ex)
            {
                PluginLog.Logger.LogException(ex, "An error occured while set plugin settings");
                return pluginSettings;
            }
        }

        private PusherOrion _pusher;
        private EventsCacheForVerification _twoFactorVerificationEventHandler;
        private OrionWsdlService.OrionServiceProxy _sharedService;

        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// _isWorking lets Stop run at most once per instance, since nothing resets it;
        /// _isPusherInitialized tells Stop whether Start got past its settings check.
        /// </summary>
        private volatile bool _isWorking = false;
        private volatile bool _isPusherInitialized = false;

        public override void StopRealTimeEventProcessing()
        {
            if (_isWorking)
                return;

            if (!_isPusherInitialized)
                return;

            _isWorking = true;

            // Cancelling first makes a still-pending Start stop at its cancellation check instead
            // of attaching handlers after this method has run.
            _cancellationTokenSource.Cancel();

            SharedResourceHolder<OrionWsdlService.OrionServiceProxy, OrionGeneralSettings, OrionServiceKey>.Instance.RemoveConsumer();

            // Handlers are detached only when the pusher exists, which is when Start got past the
            // pusher creation.
            if (_pusher != null)
            {
                if (_sharedService != null && _twoFactorVerificationEventHandler != null)
                {
                    _twoFactorVerificationEventHandler.OnOrionAuthorizationEvent -= _sharedService.ProcessOrionSkippedVerificationEvent;
                    _sharedService.OnOrionDoorOpened -= EventsCacheForVerificationOnOnOrionAuthorizationEvent;
                    OnChannelEventReceived -= _twoFactorVerificationEventHandler.ProcessChannelEvent;
                }

                _pusher.OnOrionEventReceived -= PusherOnOrionEventReceived;
                _pusher.Dispose();
            }
        }

        private void PusherOnOrionEventReceived(OrionSummaryTEvent obj)
        {
            var macroscopEventFromOrion = new OrionEvent(obj);

            GenerateEvent(macroscopEventFromOrion, obj.IsLocated);
        }

        private void EventsCacheForVerificationOnOnOrionAuthorizationEvent(string lastName, string firstName, OrionEventPassMode orionEventPassMode)
        {
            var macroscopEvent = new OrionDoorOpenedEvent(lastName,
                                                          firstName,
                                                          orionEventPassMode);

            // Door-opened events always pass false as the second argument, where summary events
            // pass their IsLocated flag.
            GenerateEvent(macroscopEvent, false);
        }
    }
}
