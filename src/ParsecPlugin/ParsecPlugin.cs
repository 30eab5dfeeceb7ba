/*
 * Connects to a Parsec event source, turns each received message into a plugin event, and can also
 * route channel events through one-factor access-granted handling and two-factor ONVIF
 * verification. Start builds the connection and handlers from the stored settings and subscribes
 * them. Stop cancels any pending initialization and removes the subscriptions. The cancellation
 * token source, the Parsec connection and the handlers are fields shared across these calls, so
 * Stop depends on what Start managed to set: a null Parsec connection tells Stop there is nothing
 * to unsubscribe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using CommonTools;
using CommonTools.Tools.SharedResource;
using GUISDK;
using GUISDK.Helpers;
using ParsecPlugin.EventReceiving;
using ParsecPlugin.Onvif;
using ParsecPlugin.Onvif.AccessControlService;
using ParsecPlugin.Onvif.AccessGrantedEvents;
using ParsecPlugin.Onvif.FaceRecognitionChannelSettings;
using ParsecPlugin.Parsec;
using ParsecPlugin.Settings;
using ParsecPlugin.Settings.ChannelSpecificSettings;
using ParsecPlugin.Settings.GeneralSettings;

namespace ParsecPlugin
{
    /// <summary>
    /// The host drives this processor through the Start, EditSettings and Stop overrides.
    /// </summary>
    [PluginHasSettings]
    [PluginGUILocalizedName("Plugins.Integration.Parsec.PluginName")]
    [Guid("296D3C81-AEFB-4B1C-9743-9ED1870BA5B6")]
    internal class ParsecEventProcessor : EventProcessor
    {
        #region Overrides
        /// <summary>
        /// The plugin's initialization
        /// </summary>
        public async override void Start(PluginSettings pluginSettings)
        {
            // Each Start replaces the source created by the field initializer, so a later Stop
            // cancels the token used by this run.
            _cancellationTokenSource = new CancellationTokenSource();
            // The `as` casts yield null when the stored settings are of another type, which the
            // check below treats as fatal.
            var generalSettings = pluginSettings.generalSettings
                as ParsecGeneralConnectionSettings;
            var channelSettings = pluginSettings.channelSpecificSettings
                as ParsecChannelSpecificSettings;

            // if settings on object instantiating were not found something really went wrong
            if (channelSettings == null || generalSettings == null)
            {
                ParsecLogger.LogError("Plugin settings were not found");
                // Returning here leaves _parsecConnection null, so a later Stop only cancels the
                // token and skips the unsubscribing.
                return;
            }

            try
            {
                // This awaits with the token that Stop cancels, so stopping mid-connect ends up in
                // the OperationCanceledException branch.
                _parsecConnection = await ParsecEventMessagesReceiversManager.CreateReceiversContextAsync(
                    generalSettings, channelSettings, _cancellationTokenSource.Token);
                _parsecConnection.MessageReceived += ProcessEventResult;
                _faceRecognitionChannelSettings = channelSettings.FaceRecognitionChannelSettings;
                // This subscribes even when neither verification mode is on, because
                // HandleChannelEvent skips handlers that were never created.
                OnChannelEventReceived += HandleChannelEvent;

                // The one-factor and two-factor branches are independent, so both handlers may be
                // created and both receive every channel event.
                if (_faceRecognitionChannelSettings.IsOneFactorVerificationEnabled)
                {
                    _accessGrantedHandler = new AccessGrantedHandler(
                        _faceRecognitionChannelSettings.AccessPointsIds);
                    _accessGrantedHandler.AccessGrantedCredentialReceived
                        += HandleAccessGrantedCredential;
                }

                if (_faceRecognitionChannelSettings.IsTwoFactorVerificationEnabled)
                {
                    var onvifSettings = new OnvifConnectionSettings
                    {
                        Address = generalSettings.Address,
                        Port = generalSettings.OnvifPort,
                        UserName = generalSettings.OnvifUserName,
                        UserPassword = generalSettings.OnvifPassword
                    };
                    _onvifConnection = new OnvifConnection(onvifSettings);
                    // The client comes from a process-wide holder keyed by the ONVIF settings, and
                    // Stop releases it with RemoveConsumer. It is fetched with
                    // CancellationToken.None, so cancelling this run's token does not abort the
                    // fetch.
                    _accessControlClient =
                        await SharedResourceHolder<IAccessControlClient, OnvifConnectionSettings,
                                SharedResourceHolderSettings>.Instance
                            .GetResourceAsync(onvifSettings, CancellationToken.None);
                    // This handler is given two conditions: the configured access point IDs and a
                    // recognized face.
                    _verificationEventHandler =
                        new VerificationEventHandler(new IVerificationCondition[]
                        {
                            new AccessPointCondition(_faceRecognitionChannelSettings.AccessPointsIds),
                            FaceRecognizedCondition.Instance
                        });
                    _verificationEventHandler.VerificationGranted
                        += HandleGrantedVerificationEvents;
                    _verificationEventHandler.VerificationEventReceived
                        += HandleVerificationEvent;
                    // Access-control events reach the verification handler through
                    // HandleAccessControlEvent, alongside the channel events forwarded in
                    // HandleChannelEvent.
                    _accessControlClient.EventReceived += HandleAccessControlEvent;
                }
            }
            catch (OperationCanceledException ex)
            {
                // Start is async void, so exceptions must be caught here or they would escape to
                // the synchronization context.
                ParsecLogger.LogException(ex, "Parsec plugin was stopped while trying to initialize");
            }
            catch (Exception ex)
            {
                ParsecLogger.LogException(ex, "The error occurred while initializing Parsec plugin");
            }
        }

        /// <summary>
        /// Missing or wrongly typed settings are replaced with defaults before the dialog opens.
        /// The same object is returned either way, and it is only changed when the dialog is
        /// confirmed.
        /// </summary>
        public override PluginSettings EditSettings(PluginSettings pluginSettings)
        {
            var generalSettings = pluginSettings.generalSettings
                as ParsecGeneralConnectionSettings;
            if (generalSettings == null)
            {
                generalSettings = new ParsecGeneralConnectionSettings();
            }
            var channelSettings = pluginSettings.channelSpecificSettings
                as ParsecChannelSpecificSettings ?? new ParsecChannelSpecificSettings();

            using (var settingsEditor = new ParsecSettingsESE(generalSettings, channelSettings))
            {
                var result = new ParsecSettingsWindow(settingsEditor)
                {
                    Owner = AncestorHelper.FindActiveWindow()
                }.ShowDialog();
                // ShowDialog returns bool?, and a null result counts as cancelled.
                if (result ?? false)
                {
                    pluginSettings.generalSettings =
                        settingsEditor.GeneralConnectionSettingsVm.GetConnectionSettings();
                    pluginSettings.channelSpecificSettings =
                        settingsEditor.ChannelSpecificSpecificSettings.GetSettings();
                }
            }
            return pluginSettings;
        }

        public override void Stop()
        {
            // Cancelling first aborts a Start that is still awaiting, before the null check below
            // returns early.
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();

            // This is null when Start returned early, failed while connecting, or has not finished
            // connecting.
            if (_parsecConnection == null)
            {
                return;
            }

            OnChannelEventReceived -= HandleChannelEvent;

            // This mirrors the two-factor branch of Start. A null client means initialization
            // failed before the shared resource was obtained, so there is no consumer to release.
            if (_faceRecognitionChannelSettings.IsTwoFactorVerificationEnabled
                && _accessControlClient != null)
            {
                _accessControlClient.EventReceived -= HandleAccessControlEvent;
                _verificationEventHandler.VerificationEventReceived -= HandleVerificationEvent;
                SharedResourceHolder<IAccessControlClient, OnvifConnectionSettings,
                    SharedResourceHolderSettings>.Instance.RemoveConsumer();
            }
            _parsecConnection.MessageReceived -= ProcessEventResult;
            _parsecConnection.Dispose();
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Processes all events received by the Parsec plugin
        /// </summary>
        private void ProcessEventResult(EventMessage eventMessage)
        {
            // The message is turned into a plugin event first, then logged.
            GenerateEvent(new ParsecEvent(eventMessage), false);
            ParsecLogger.LogEventMessage(eventMessage);
        }

        /// <summary>
        /// Every VerificationEvent raised through VerificationEventReceived is answered with a
        /// Denied decision, and other step event types are ignored.
        /// </summary>
        private async void HandleVerificationEvent(VerificationStepEvent stepEvent)
        {
            var verificationEvent = stepEvent as VerificationEvent;
            if (verificationEvent == null)
            {
                return;
            }

            try
            {
                await _onvifConnection.SendExternalAuthorization(verificationEvent.VerificationToken,
                    verificationEvent.Key, Decision.Denied);
            }
            catch (Exception ex)
            {
                ParsecLogger.LogException(ex,
                    $"An error occured while handling unsuccessful 2 factor verification");
            }
        }

        private async void HandleGrantedVerificationEvents(List<VerificationStepEvent> events)
        {
            try
            {
                // Single throws when the list holds zero or several VerificationEvent items. That
                // exception is logged below and no Granted decision is sent.
                var workingEvent = events.OfType<VerificationEvent>()
                    .Single();
                await _onvifConnection.SendExternalAuthorization(workingEvent.VerificationToken,
                    workingEvent.Key, Decision.Granted);
            }
            catch (Exception ex)
            {
                ParsecLogger.LogException(ex,
                    $"An error occured while handling success 2 factor verification");
            }
        }

        /// <summary>
        /// Forwards ONVIF access-control events into the same verification pipeline that receives
        /// channel events.
        /// </summary>
        private void HandleAccessControlEvent(AccessControlEvent accessControlEvent)
        {
            _verificationEventHandler.ProcessChannelEvent(accessControlEvent);
        }

        /// <summary>
        /// Access-granted credentials found by the one-factor handler are raised as plugin events
        /// without further checks.
        /// </summary>
        private void HandleAccessGrantedCredential(AccessGrantedCredentialEvent eventArgs)
        {
            GenerateEvent(eventArgs, false);
        }

        private void HandleChannelEvent(RawEvent rawevent) 
        {
            // The null-conditional calls let each handler run only if its verification mode was
            // enabled in Start.
            _accessGrantedHandler?.ProcessChannelEvent(rawevent);
            _verificationEventHandler?.ProcessChannelEvent(rawevent);
        }
        #endregion
        #region Private fields

        /// <summary>
        /// This is replaced in Start, so this instance only matters if Stop runs without a prior
        /// Start.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private OnvifConnection _onvifConnection;
        private AccessGrantedHandler _accessGrantedHandler;
        /// <summary>
        /// This is set only after a successful connect in Start, and Stop uses it as the marker
        /// that initialization got that far.
        /// </summary>
        private ParsecEventMessagesReceiversContext _parsecConnection;
        private OnvifChannelSettings _faceRecognitionChannelSettings;
        private VerificationEventHandler _verificationEventHandler;
        /// <summary>
        /// This is shared through the resource holder rather than owned here, so Stop releases it
        /// instead of disposing it.
        /// </summary>
        private IAccessControlClient _accessControlClient;

        #endregion
    }
}
